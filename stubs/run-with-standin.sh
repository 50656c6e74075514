#!/bin/bash
# Starts the device stand-in (CanBusStandIn) as an adapter with radars behind it, then starts a
# program that meets it as a user would: for dongle and cub the stand-in's pty is bind-mounted
# over /dev/ttyS0 in a private mount namespace (the real /dev/ttyS0 is never touched) and the WMI
# stand-in lists it under a caption that adapter's control takes; for peak the PCAN-Basic
# stand-in finds it on 127.0.0.1. Run as root under a display, e.g.
#   xvfb-run -a bash stubs/run-with-standin.sh cub CANDeviceSelector 1=V1.2.3 2=V1.2.4
set -e
mode=$1
program=$2
shift 2
root=$(cd "$(dirname "$0")/.." && pwd)
case $program in
    CANDeviceSelector) dir=$root/CANDeviceSelector ;;
    ZenroTec) dir=$root/ZenroTec ;;
    *) echo "usage: $0 dongle|cub|peak CANDeviceSelector|ZenroTec n=version ..." >&2; exit 2 ;;
esac
exe=$dir/bin/Debug/net48/$program.exe
standin=$root/stubs/CanBusStandIn/bin/Debug/net48/CanBusStandIn.exe
[ -f "$exe" ] && [ -f "$standin" ] || dotnet build "$root" -v q
work=$(mktemp -d)
trap 'kill $pid 2>/dev/null; rm -rf "$work"' EXIT
gcc -shared -fPIC -o "$work/ptyserial.so" "$root/stubs/ptyserial.c" -ldl
export CAN_WMI_DEVICES=$work/devices MONO_IOMAP=all
if [ "$mode" = peak ]; then
    export PCAN_STANDIN_PORT=${PCAN_STANDIN_PORT:-47011}
    mono "$standin" peak "$PCAN_STANDIN_PORT" "$@" &
    pid=$!
    : > "$CAN_WMI_DEVICES"
    sleep 1
    cd "$dir" && mono "$exe"
    exit
fi
socat pty,raw,echo=0,link="$work/pty" EXEC:"mono $standin $mode $*" &
pid=$!
while [ ! -e "$work/pty" ]; do sleep 0.1; done
if [ "$mode" = dongle ]; then
    echo "USB-SERIAL CH340 (COM3) (/dev/ttyS0)" > "$CAN_WMI_DEVICES"
else
    echo "USB Serial Device (COM3) (/dev/ttyS0)" > "$CAN_WMI_DEVICES"
fi
unshare -m bash -c 'mount --make-rprivate / && mount --bind "$(readlink -f "$1/pty")" /dev/ttyS0 && cd "$2" && LD_PRELOAD="$1/ptyserial.so" exec mono "$3"' - "$work" "$dir" "$exe"
