#!/usr/bin/env bash
# Stand-in for Visual Studio itself: marks editions installed in Mono's registry folder that
# MONO_REGISTRY_PATH names, for the installers to find.
#   8.0 to 14.0: HKEY_CLASSES_ROOT\VisualStudio.DTE.N.0
#   15, 16, 17:  an instance under HKLM\Software\Microsoft\VisualStudio\Setup\Instances (read by
#                stubs/SetupConfigurationClass.cs), installed in a folder made under $VS_EDITIONS
#                (default ./editions) that holds Common7\IDE\Extensions\extensions.configurationchanged.
# Usage: MONO_REGISTRY_PATH=reg stubs/mark-editions.sh 10.0 14.0 16 ...
set -eu
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to the registry folder}"
editions=$(mkdir -p "${VS_EDITIONS:-editions}" && cd "${VS_EDITIONS:-editions}" && pwd)
for edition in "$@"; do
    case "$edition" in
    8.0|9.0|10.0|11.0|12.0|14.0)
        mkdir -p "$MONO_REGISTRY_PATH/ClassesRoot/visualstudio.dte.$edition" ;;
    15|16|17)
        path="$editions/vs$edition"
        mkdir -p "$path/Common7\\IDE\\Extensions"
        : > "$path/Common7\\IDE\\Extensions/extensions.configurationchanged"
        key="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/visualstudio/setup/instances/vs$edition"
        mkdir -p "$key"
        cat > "$key/values.xml" <<XML
<values>
<value name="InstallationName" type="string">VisualStudio/$edition.0</value>
<value name="InstallationPath" type="string">$path</value>
<value name="InstallationVersion" type="string">$edition.0.0.0</value>
<value name="DisplayName" type="string">Visual Studio $edition</value>
<value name="Description" type="string">Visual Studio $edition, marked installed by stubs/mark-editions.sh</value>
</values>
XML
        echo "$edition: $path" ;;
    *)
        echo "unknown edition $edition (8.0 9.0 10.0 11.0 12.0 14.0 15 16 17)" >&2; exit 1 ;;
    esac
done
