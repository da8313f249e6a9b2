#!/usr/bin/env bash
# Starts the stand-in SMTP server (local runs only, nothing is delivered) on 127.0.0.1:4650 with
# implicit TLS, in the background, unless something already answers there. Each message is
# written as a .eml file into .stubdata/mail/. Makes its certificate (CN=localhost, SAN localhost
# and 127.0.0.1) in .stubdata/smtp/ if missing and trusts it on the machine, so MailKit accepts it.
# Needs root (apt-get, update-ca-certificates). The log is .stubdata/smtp/stub.log.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
data="$repo/.stubdata/smtp"
mail="$repo/.stubdata/mail"
port=4650
trusted=/usr/local/share/ca-certificates/e-signature-smtp-stand-in.crt
mkdir -p "$data" "$mail"

if ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
  apt-get update -qq && apt-get install -y -qq python3-aiosmtpd >/dev/null
fi

if [ ! -s "$data/cert.pem" ] || [ ! -s "$data/key.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -keyout "$data/key.pem" -out "$data/cert.pem" 2>/dev/null
  echo "smtp stand-in: made certificate $data/cert.pem"
fi
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }

if answers; then
  echo "smtp stand-in: already answering on 127.0.0.1:$port"
  exit 0
fi
if ! cmp -s "$data/cert.pem" "$trusted"; then
  cp "$data/cert.pem" "$trusted"
  update-ca-certificates >/dev/null 2>&1
  echo "smtp stand-in: certificate trusted ($trusted)"
fi
nohup /usr/bin/python3 "$here/smtp_stub.py" --port "$port" --cert "$data/cert.pem" --key "$data/key.pem" \
  --mail "$mail" >>"$data/stub.log" 2>&1 &
for _ in $(seq 1 50); do
  if answers; then echo "smtp stand-in: started on 127.0.0.1:$port (pid $!), mail in $mail"; exit 0; fi
  sleep 0.1
done
echo "smtp stand-in: did not start, see $data/stub.log" >&2
exit 1
