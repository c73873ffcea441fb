/*
 * Names the two setup kinds, Ïnstall and Oppgradering, in that order.
 */
namespace SyviTor.Models
{
    public enum SetupType { Ïnstall, Oppgradering}
}
