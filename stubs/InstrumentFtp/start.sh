#!/usr/bin/env bash
# Stand-in for the scanner instrument's FTP service (its file storage: firmware files with their
# manifest under /ScanServer, the instrument read-write configuration under /Config, firmware
# backups the host makes there, and ipSetup/ where the change-IP tool puts its script: the storage
# is the home of the controller's Telnet account, see stubs/ScannerStandIn/Telnet.cs). It runs
# Debian's vsftpd (apt-get install vsftpd) on a loopback address (the scanner's), anonymous login, serving a fresh copy of
# storage/ beside this script. The instrument starts with the factory-default read-write
# configuration the program ships, then storage/Config on top.
# Needs root (vsftpd drops to its 'ftp' user and chroots into the served folder).
#
#   start.sh [port] [root] [program-dir] [address]    port 21, root /tmp/scanner-ftp-<port>, program-dir bin/, address 127.0.0.1
#   stop:  kill "$(cat <root>.pid)"
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-21}
root=${2:-/tmp/scanner-ftp-$port}
progdir=${3:-$here/../../bin}
address=${4:-127.0.0.1}

if [ -f "$root.pid" ]; then kill "$(cat "$root.pid")" 2>/dev/null || true; rm -f "$root.pid"; sleep 0.3; fi
rm -rf "$root"
mkdir -p "$root/Config" "$root/ipSetup"
defaults="$progdir/FactoryDefaultConfig/InstrumentConfig"
if [ -d "$defaults" ]; then cp "$defaults"/*.xml "$root/Config/" 2>/dev/null || true; fi
cp -r "$here/storage/." "$root/"
chmod 755 "$root"
chown -R ftp:ftp "$root"/*
chown root:root "$root"
mkdir -p /var/run/vsftpd/empty

cat > "$root.conf" <<EOF
listen=YES
listen_address=$address
listen_port=$port
background=NO
anonymous_enable=YES
local_enable=NO
anon_root=$root
write_enable=YES
anon_upload_enable=YES
anon_mkdir_write_enable=YES
anon_other_write_enable=YES
anon_world_readable_only=NO
anon_umask=022
connect_from_port_20=NO
secure_chroot_dir=/var/run/vsftpd/empty
seccomp_sandbox=NO
use_localtime=YES
EOF

vsftpd "$root.conf" > "$root.out" 2>&1 &
echo $! > "$root.pid"
for _ in $(seq 50); do
  if (exec 3<>"/dev/tcp/$address/$port") 2>/dev/null; then exit 0; fi
  sleep 0.1
done
echo "vsftpd did not start on $address:$port:" >&2; cat "$root.out" >&2; exit 1
