#!/usr/bin/env bash
# Puts e-mail messages into the maildir that stubs/Mailbox/start.sh serves over POP3, as a mail
# delivery agent would (written to tmp/, then moved into new/ under a unique name).
# Usage: stubs/Mailbox/deliver.sh MESSAGE_FILE...   (into $MAILBOX_DIR, else /tmp/fendalia-mailbox)
set -euo pipefail
maildir="${MAILBOX_DIR:-/tmp/fendalia-mailbox}/Maildir"
[ -d "$maildir/new" ] || { echo "no maildir at $maildir: run stubs/Mailbox/start.sh first" >&2; exit 1; }

deliver() {
  local name="$(date +%s).M$(date +%N)P$$R$RANDOM.$(hostname)"
  cat > "$maildir/tmp/$name"
  chown --reference="$maildir" "$maildir/tmp/$name"
  mv "$maildir/tmp/$name" "$maildir/new/$name"
  echo "$maildir/new/$name"
}
for file in "$@"; do deliver < "$file"; done
