/* Stand-in for kernel32.dll's AttachConsole under Mono on Linux (see README).
   The process already writes to the terminal that started it. */
int AttachConsole(int dwProcessId)
{
    return 1;
}
