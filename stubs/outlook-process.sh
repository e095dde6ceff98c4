#!/bin/sh
# Stand-in for a running Microsoft Outlook process (Diag.OutlookFound looks for a process named "outlook").
# Mono names a process after its executable file, so the system's `sleep` is copied to a temp folder as
# `outlook` and run there.
#   outlook-process.sh start   starts it, prints its pid, writes the pid file
#   outlook-process.sh stop    kills it by that pid (waits until it is gone), removes the temp folder and the pid file
# Pid file: $OUTLOOK_PIDFILE, default ${TMPDIR:-/tmp}/outlook-standin.pid
set -e
pidfile=${OUTLOOK_PIDFILE:-${TMPDIR:-/tmp}/outlook-standin.pid}
running() { [ -f "$pidfile" ] && exe=$(readlink "/proc/$(cat "$pidfile")/exe") && [ "${exe##*/}" = outlook ]; }
case "$1" in
start)
    if running; then cat "$pidfile"; exit 0; fi
    dir=$(mktemp -d "${TMPDIR:-/tmp}/outlook.XXXXXX")
    cp "$(command -v sleep)" "$dir/outlook"
    "$dir/outlook" infinity </dev/null >/dev/null 2>&1 &
    echo $! > "$pidfile"
    echo $!
    ;;
stop)
    if running; then
        pid=$(cat "$pidfile"); kill "$pid"; rm -rf "${exe%/outlook}"
        n=0; while [ -e "/proc/$pid" ] && [ $n -lt 50 ]; do sleep 0.1; n=$((n + 1)); done  # until reaped
    fi
    rm -f "$pidfile"
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
