#!/usr/bin/env bash
# ./run.sh test   安装缺少的 Debian 包, 构建全部项目, 运行测试
# ./run.sh start  带替身启动 TalsaZa: 网站替身, cups-pdf 打印机, 没有 DISPLAY 时的 Xvfb 双屏
set -e
cd "$(dirname "$0")"
SUDO=$([ "$(id -u)" = 0 ] || echo sudo)
PACKAGES="mono-runtime mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb xauth openbox trayer
  cups cups-client printer-driver-cups-pdf fonts-wqy-microhei imagemagick poppler-utils"
PORT=18080
pids=()
trap '[ ${#pids[@]} = 0 ] || kill "${pids[@]}" 2>/dev/null' EXIT

install() {
  missing=$(for p in $PACKAGES; do dpkg-query -W -f '${Status}' "$p" 2>/dev/null | grep -q "ok installed" || echo "$p"; done)
  [ -z "$missing" ] || { $SUDO apt-get update && $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing; }
  $SUDO bash stubs/printers.sh
}

# 没有 DISPLAY 时: Xvfb 两个屏幕 (第二个是客显), 窗口管理器和托盘
display() {
  [ -z "$DISPLAY" ] || return 0
  n=90; while [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
  export DISPLAY=:$n
  Xvfb $DISPLAY +xinerama -screen 0 1280x800x24 -screen 1 800x600x24 >/dev/null 2>&1 & pids+=($!)
  while [ ! -e /tmp/.X11-unix/X$n ]; do sleep 0.2; done
  openbox >/dev/null 2>&1 & pids+=($!)
  trayer >/dev/null 2>&1 & pids+=($!)
  echo "DISPLAY=$DISPLAY"
}

case "$1" in
  test)
    install
    dotnet build TalsaZa.slnx
    display
    dotnet test TalsaZa.slnx --no-build
    ;;
  start)
    install
    dotnet build src/TalsaZa
    dotnet build stubs/SaasServer
    mono stubs/SaasServer/bin/Debug/net48/SaasServer.exe 127.0.0.1 $PORT & pids+=($!)
    out=src/TalsaZa/bin/Debug/net48
    cp -n stubs/Config/*.json $out/Config/
    display
    (cd $out && mono TalsaZa.exe)
    ;;
  *)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
