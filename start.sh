#!/bin/bash
# Builds and starts the program against the vendor server's stand-in on a loopback port, with
# the browser's stand-in first on PATH. TOKEN sets the request token (sHF); TOKEN= leaves it empty.
cd "$(dirname "$0")"
dotnet build src -nologo -v q || exit 1
python3 stubs/vendor_server.py 8765 &
server=$!
cat > src/bin/Debug/net48/ScreenCameraStudio.exe.config <<CONFIG
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <configSections>
    <sectionGroup name="applicationSettings" type="System.Configuration.ApplicationSettingsGroup, System">
      <section name="ScreenCamera.Properties.Settings" type="System.Configuration.ClientSettingsSection, System" />
    </sectionGroup>
  </configSections>
  <applicationSettings>
    <ScreenCamera.Properties.Settings>
      <setting name="sServerUrl" serializeAs="String"><value>http://127.0.0.1:8765/</value></setting>
      <setting name="sHF" serializeAs="String"><value>${TOKEN-sample-token}</value></setting>
    </ScreenCamera.Properties.Settings>
  </applicationSettings>
</configuration>
CONFIG
[ -n "$DISPLAY" ] || xvfb="xvfb-run -a"
PATH="$PWD/stubs:$PATH"
cd src/bin/Debug/net48
MONO_IOMAP=all $xvfb mono ScreenCameraStudio.exe
kill $server
