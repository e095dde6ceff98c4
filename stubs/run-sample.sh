#!/usr/bin/env bash
# Runs the built program once against the sample in stubs/sample, with the stand-ins (see README):
# a copy of the sample and of the program in a fresh lower-case folder (default /tmp/pst-migrator-sample),
# the shipped settings with the sample's Linux paths and run choices, the Outlook process stand-in running.
# The output folders end in "/" so that the files the program names folder + "\" + name land inside them.
# Mono is run through a copy named after the program: other processes see a Mono process under its
# executable's name, and CheckForProcess looks for the program's name, as on Windows.
set -eu
cd "$(dirname "$0")/.."
run=${1:-/tmp/pst-migrator-sample}
rm -rf "$run" && mkdir -p "$run/app"
cp -r stubs/sample "$run/data"
touch -d "30 days ago" "$run"/data/*.pst "$run"/data/search/*.pst  # PSTs that have lain there a while
cp -r src/bin/Debug/net48/. "$run/app/"
settings=(
  VerboseLogPath="$run/logs/pstmigrator.log" StatusMessagePath="$run/status/" NOIDMIFFolder="$run/noidmifs/"
  AuditLogFolder="$run/audit/" SearchForDisconnectedPSTs=YES SearchPath="$run/data/search" IgnorePSTFiles=YES IgnorePSTFileNames=copy
  IgnoreRecentFilesDays=0 VerifyOwner=YES VerifyOwnerCount=2 TrackErrors=YES CalculateTotalCounts=YES WriteConfigurationManagerNOIDMIF=YES
  ShowUserStatus=NO KeepActive=NO CheckForProcess=YES CheckDefinitionFiles=NO AcceptEULA=YES
  DeployFolderName="$run/deploy" PST_File_Store="$run/pststore" InstantCleanupTempFolder="$run/temp"
  DisconnectMessagePath="$run/disconnect.txt" RegistrationFilePath="$run/registration.txt" ${SAMPLE_SETTINGS:-}
)
sed_args=()
for kv in "${settings[@]}"; do sed_args+=(-e "s|key=\"${kv%%=*}\" value=\"[^\"]*\"|key=\"${kv%%=*}\" value=\"${kv#*=}\"|"); done
sed "${sed_args[@]}" src/App.config > "$run/app/PST Migrator for Outlook.exe.config"
export OUTLOOK_PROFILE="$run/data/profile.xml" HOME="$run/home" USERPROFILE="$run/home"  # HOME: Mono keeps HKCU in ~/.mono/registry
stubs/outlook-process.sh start >/dev/null
trap 'stubs/outlook-process.sh stop >/dev/null' EXIT
cp "$(readlink -f "$(command -v mono)")" "$run/app/PST Migrator for Outlook"
xvfb-run -a "$run/app/PST Migrator for Outlook" "$run/app/PST Migrator for Outlook.exe"
