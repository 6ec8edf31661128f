#!/usr/bin/env bash
# Starts the editor: makes the data folders under ./Data, starts the local web services in the background, runs the
# example host (input lines on stdin) and stops the services when it ends.
# Usage: bash example/start.sh [PRESENTATION_ID [design|edit|timeline|publish]]
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DATA="$PWD/Data"
PLUGINS="$DATA/StreamingAssets/Plugins/WIN/x86"
mkdir -p "$DATA/persistent" "$PLUGINS" "$DATA/SearchImages" "$DATA/Uploads"
if command -v ffmpeg >/dev/null 2>&1; then
    ln -sfn "$(command -v ffmpeg)" "$PLUGINS/ffmpeg.exe"
else
    echo "ffmpeg is not installed: soundtrack conversion and video export will fail." >&2
fi
export UNITY_PERSISTENT_DATA_PATH="$DATA/persistent"
export UNITY_STREAMING_ASSETS_PATH="$DATA/StreamingAssets"

# Local replacements of the image search, video site and sign-in services (settings: stubs/WebServices/Program.cs).
export WEBSERVICES_PORT="${WEBSERVICES_PORT:-5080}"
export IMAGE_SEARCH_FOLDER="${IMAGE_SEARCH_FOLDER:-$DATA/SearchImages}"
export IMAGE_SEARCH_KEY="${IMAGE_SEARCH_KEY:-local-key}"
export VIDEO_UPLOAD_FOLDER="${VIDEO_UPLOAD_FOLDER:-$DATA/Uploads}"
dotnet build "$ROOT/stubs/WebServices" -nologo -v q -clp:ErrorsOnly
dotnet build "$ROOT/example" -nologo -v q -clp:ErrorsOnly
setsid dotnet run --no-build --project "$ROOT/stubs/WebServices" </dev/null >"$DATA/webservices.log" 2>&1 &
WEB=$!
trap 'kill -- -"$WEB" 2>/dev/null || true' EXIT
for _ in $(seq 100); do
    grep -q "Web services listening" "$DATA/webservices.log" && break
    kill -0 "$WEB" 2>/dev/null || { cat "$DATA/webservices.log" >&2; exit 1; }
    sleep 0.2
done
LOCAL="http://127.0.0.1:$WEBSERVICES_PORT"
export UNITY_WWW_REDIRECT="https://pixabay.com=$LOCAL/pixabay;https://oauth2.googleapis.com=$LOCAL/oauth2;https://www.googleapis.com=$LOCAL/googleapis"

dotnet run --no-build --project "$ROOT/example" -- "$@"
