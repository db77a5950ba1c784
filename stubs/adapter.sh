#!/bin/sh
# Stand-in for the lens adapter, a serial device: a socat pseudo-terminal pair. The program opens
# ADAPTER_PORT; DEVICE_PORT is the device's side; socat's hex dump of the traffic goes to
# ADAPTER_DUMP. LD_PRELOAD carries pty-ioctl.c, which lets Mono's SerialPort open a pty.
# Usage: stubs/adapter.sh command [arguments...]
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
gcc -shared -fPIC -o "$dir/pty-ioctl.so" "$here/pty-ioctl.c" -ldl
export ADAPTER_PORT="$dir/adapter" DEVICE_PORT="$dir/device" ADAPTER_DUMP="${ADAPTER_DUMP:-$dir/dump.txt}"
socat -x -v pty,raw,echo=0,link="$ADAPTER_PORT" pty,raw,echo=0,link="$DEVICE_PORT" 2>"$ADAPTER_DUMP" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null' EXIT
while [ ! -e "$ADAPTER_PORT" ] || [ ! -e "$DEVICE_PORT" ]; do sleep 0.1; done
echo "adapter stand-in: ADAPTER_PORT=$ADAPTER_PORT DEVICE_PORT=$DEVICE_PORT ADAPTER_DUMP=$ADAPTER_DUMP" >&2
LD_PRELOAD="$dir/pty-ioctl.so${LD_PRELOAD:+:$LD_PRELOAD}" "$@"
