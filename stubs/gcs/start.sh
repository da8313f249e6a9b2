#!/usr/bin/env bash
# Starts the stand-in for Google Cloud Storage (local runs only) on 127.0.0.1:4443, in the
# background, unless something already answers there. Makes a throwaway service-account key
# (no real account) at .stubdata/gcs/key.json if it is missing; the app signs URLs with it.
# Objects are kept under .stubdata/gcs/, the log is .stubdata/gcs/stub.log.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
data="$repo/.stubdata/gcs"
port=4443
mkdir -p "$data"

if [ ! -s "$data/key.json" ]; then
  pem="$(openssl genrsa 2048 2>/dev/null | openssl pkcs8 -topk8 -nocrypt)"
  PEM="$pem" PORT="$port" /usr/bin/python3 - "$data/key.json" <<'EOF'
import json, os, sys
key = {
    "type": "service_account",
    "project_id": "local-stand-in",
    "private_key_id": "stand-in-key",
    "private_key": os.environ["PEM"] + "\n",
    "client_email": "stand-in@local-stand-in.iam.gserviceaccount.com",
    "client_id": "0",
    "token_uri": "http://127.0.0.1:%s/token" % os.environ["PORT"],
}
with open(sys.argv[1], "w") as f:
    json.dump(key, f, indent=2)
EOF
  echo "gcs stand-in: made throwaway key $data/key.json"
fi

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }

if answers; then
  echo "gcs stand-in: already answering on 127.0.0.1:$port"
  exit 0
fi
nohup /usr/bin/python3 "$here/gcs_stub.py" --port "$port" --data "$data" >>"$data/stub.log" 2>&1 &
for _ in $(seq 1 50); do
  if answers; then echo "gcs stand-in: started on 127.0.0.1:$port (pid $!)"; exit 0; fi
  sleep 0.1
done
echo "gcs stand-in: did not start, see $data/stub.log" >&2
exit 1
