#!/usr/bin/env bash
# Stand-in launcher: plugs the stand-in tool (tool.exe) into a virtual serial port. socat puts the
# program on a pseudo-terminal linked as DIR/COMn, and DIR/COMn.id gets the PnP device id and name
# that the WMI stand-in serves. It runs until it is stopped; then the port is unplugged.
# usage: plug.sh DIR COMn PROFILE [OUTFILE] [PNPID] [NAME]
set -u
dir=$(cd "$1" && pwd) port=$2 profile=$3 out=${4:-$dir/$2.fw}
pnp=${5:-'USB\VID_10C4&PID_EA60\0001'} name=${6:-'CP210x USB to UART Bridge'}
tool=${TOOL_EXE:-$(cd "$(dirname "$0")" && pwd)/bin/Debug/net48/tool.exe}
printf '%s\n%s\n' "$pnp" "$name" > "$dir/$port.id"
socat pty,raw,echo=0,link="$dir/$port" EXEC:"mono $tool $profile $out" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; wait $socat_pid; rm -f "$dir/$port" "$dir/$port.id"; exit 0' TERM INT
wait $socat_pid
rm -f "$dir/$port" "$dir/$port.id"
