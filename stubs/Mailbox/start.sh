#!/usr/bin/env bash
# The POP3 mailbox that part 013 (payment pairing) reads: Debian's dovecot-pop3d, run as a private
# instance serving one local maildir on 127.0.0.1 (plain-text login, no SSL).
# Usage: stubs/Mailbox/start.sh   (folder $MAILBOX_DIR, else /tmp/fendalia-mailbox)
# Port, user and password: $MAILBOX_PORT (1110), $MAILBOX_USER (payments), $MAILBOX_PASSWORD (payments).
# Messages are put in with stubs/Mailbox/deliver.sh. Stop: kill "$(cat FOLDER/run/master.pid)".
set -euo pipefail
dir="$(realpath -m "${MAILBOX_DIR:-/tmp/fendalia-mailbox}")"
port="${MAILBOX_PORT:-1110}"
user="${MAILBOX_USER:-payments}"
password="${MAILBOX_PASSWORD:-payments}"

answers() { timeout 2 bash -c "exec 3<>/dev/tcp/127.0.0.1/$port && head -c 3 <&3" 2>/dev/null | grep -q '+OK'; }

if ! command -v dovecot >/dev/null || [ ! -x /usr/lib/dovecot/pop3 ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y dovecot-pop3d
fi
if answers; then echo "mailbox already answers on 127.0.0.1:$port"; exit 0; fi

# Dovecot gives no mail access as root: as root, the mailbox belongs to the system user "mail".
owner="$(id -un)"; [ "$(id -u)" = 0 ] && owner=mail
mkdir -p "$dir"/Maildir/{cur,new,tmp} "$dir"/home "$dir"/state
chown -R "$owner:$(id -gn "$owner")" "$dir/Maildir" "$dir/home"
echo "$user:{PLAIN}$password::::::" > "$dir/passwd"
cat > "$dir/dovecot.conf" <<CONF
protocols = pop3
listen = 127.0.0.1
base_dir = $dir/run
state_dir = $dir/state
log_path = $dir/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = $(id -u "$owner")
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $dir/passwd
}
userdb {
  driver = static
  args = uid=$(id -u "$owner") gid=$(id -g "$owner") home=$dir/home/%u
}
mail_location = maildir:$dir/Maildir
pop3_uidl_format = %08Xu%08Xv
service pop3-login {
  inet_listener pop3 {
    address = 127.0.0.1
    port = $port
  }
  inet_listener pop3s {
    port = 0
  }
}
CONF

dovecot -c "$dir/dovecot.conf" </dev/null >/dev/null 2>&1
for _ in $(seq 50); do
  if answers; then echo "mailbox answers on 127.0.0.1:$port (maildir $dir/Maildir)"; exit 0; fi
  sleep 0.2
done
echo "mailbox did not answer on 127.0.0.1:$port; see $dir/dovecot.log" >&2
exit 1
