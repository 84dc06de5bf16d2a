#!/bin/sh
# Registers the SharePoint 2010 stand-in, as SharePoint's setup would: the folder $1 gets a farm (empty if new) and
# stsadm.exe in bin/, and HKLM\SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0 "Location" names it,
# in Mono's registry under $MONO_REGISTRY_PATH. Build first (dotnet build).
set -e
mkdir -p "$1/bin"
cp "$(dirname "$0")"/stsadm/bin/Debug/net48/stsadm.exe "$1/bin/"
touch "$1/farm.txt"
key="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/shared tools/web server extensions/14.0"
mkdir -p "$key"
printf '<values><value name="Location" type="string">%s</value></values>\n' "$1" > "$key/values.xml"
