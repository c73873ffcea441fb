#!/bin/bash
# Oppsett av stand-in IIS (se README): applicationHost.config med "Default Web Site" i mappen $1,
# IIS-versjonen i Mono sitt register (HKLM Software\Microsoft\InetStp), og linjen som eksporterer IIS_APPHOST_CONFIG.
set -e
dir=$(realpath -m "${1:?mappe mangler}")
mkdir -p "$dir/wwwroot"
cat > "$dir/applicationHost.config" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.applicationHost>
    <applicationPools>
      <add name="DefaultAppPool" />
      <add name="MelrefenAppPool" />
    </applicationPools>
    <sites>
      <site name="Default Web Site" id="1">
        <application path="/" applicationPool="DefaultAppPool">
          <virtualDirectory path="/" physicalPath="$dir/wwwroot" />
        </application>
        <bindings>
          <binding protocol="http" bindingInformation="*:80:" />
        </bindings>
      </site>
    </sites>
  </system.applicationHost>
</configuration>
EOF
reg=/etc/mono/registry/LocalMachine/software/microsoft/inetstp
mkdir -p $reg
cat > $reg/values.xml <<EOF
<values>
<value name="MajorVersion" type="int">10</value>
<value name="MinorVersion" type="int">0</value>
</values>
EOF
echo "export IIS_APPHOST_CONFIG=$dir/applicationHost.config"
