#!/bin/sh
# Installs what retarget and its tests need on a Debian machine: Mono's class libraries, a 32-bit C library
# and C compiler, and a 32-bit mono-sgen unpacked from Debian's packages into .mono32/ with its own config.
set -e
cd "$(dirname "$0")"
case "$(uname -m)" in
    x86_64) arch=i386; cc=gcc-multilib ;;
    aarch64) arch=armhf; cc=gcc-arm-linux-gnueabihf ;;
    *) echo "setup.sh: no 32-bit runtime for $(uname -m)" >&2; exit 1 ;;
esac
sudo=$([ "$(id -u)" = 0 ] || echo sudo)
if ! dpkg -s mono-devel "libc6:$arch" "zlib1g:$arch" "libgssapi-krb5-2:$arch" "$cc" >/dev/null 2>&1; then
    $sudo dpkg --add-architecture "$arch"
    $sudo apt-get update -q
    $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel "libc6:$arch" "zlib1g:$arch" "libgssapi-krb5-2:$arch" "$cc"
fi
if [ ! -x .mono32/usr/bin/mono-sgen ]; then
    rm -rf .mono32 && mkdir .mono32
    (cd .mono32 && apt-get download "mono-runtime-sgen:$arch" "mono-runtime-common:$arch" && for f in *.deb; do dpkg -x "$f" .; done)
    sed "s|\$mono_libdir/|$PWD/.mono32/usr/lib/|g" /etc/mono/config > .mono32/config
fi
