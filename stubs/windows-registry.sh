#!/bin/sh
# Stand-in for the registry layout every Windows has: the keys that the setup program opens,
# created in Mono's registry store before the program starts. Machine keys go under
# MONO_REGISTRY_PATH (Mono's default is /etc/mono/registry), the current user's under
# ~/.mono/registry; each key is a lowercase folder there.
set -e
machine="${MONO_REGISTRY_PATH:-/etc/mono/registry}"
for key in \
    "LocalMachine/software/microsoft/windows nt/currentversion/winlogon" \
    "LocalMachine/software/microsoft/windows/currentversion/authentication/credential providers" \
    "LocalMachine/software/microsoft/windows/currentversion/uninstall" \
    "ClassesRoot/clsid" \
    "Users/.default/control panel/desktop"
do
    mkdir -p "$machine/$key"
done
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
