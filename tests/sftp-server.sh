#!/usr/bin/env bash
# Starts a local SFTP server for the tests and for trying hosted mode by hand: Debian's
# openssh-server sshd on 127.0.0.1 with a config and host key of its own, a throwaway user and
# its pending and completed folders. Prints the values to enter in Options. "stop" stops it.
set -eu
state=/tmp/discomar-sftp
port=2222 user=medpass password=medpass1 home=/home/medpass
if [ "${1:-}" = stop ]; then
  [ -f $state/sshd.pid ] && kill "$(cat $state/sshd.pid)" 2>/dev/null || true
  exit 0
fi
mkdir -p $state /run/sshd
id $user > /dev/null 2>&1 || useradd -m -d $home -s /usr/sbin/nologin $user
echo "$user:$password" | chpasswd
mkdir -p $home/pending $home/completed
chown $user: $home/pending $home/completed
[ -f $state/host_key ] || ssh-keygen -q -t ecdsa -N "" -f $state/host_key
cat > $state/sshd_config <<CONFIG
ListenAddress 127.0.0.1
Port $port
HostKey $state/host_key
PidFile $state/sshd.pid
AllowUsers $user
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
Subsystem sftp internal-sftp
ForceCommand internal-sftp
CONFIG
if ! { [ -f $state/sshd.pid ] && kill -0 "$(cat $state/sshd.pid)" 2> /dev/null; }; then
  /usr/sbin/sshd -f $state/sshd_config
fi
echo "ecdsa-sha2-nistp256 256 $(ssh-keygen -l -E sha256 -f $state/host_key.pub | cut -d' ' -f2)" > $state/hostkey
echo "Server 127.0.0.1, port $port, user $user, password $password, key: $(cat $state/hostkey)"
echo "Pending folder $home/pending, completed folder $home/completed"
