#!/usr/bin/env bash
# Builds the REST and Manager web apps and starts them: a copy of the instance folder and of the
# GIS server stand-in's seed site in a run folder, the apps in fastcgi-mono-server4 behind nginx on
# 127.0.0.1, mounted at /ArcGIS/rest and /ArcGIS/Manager. "bash start.sh stop" stops them.
# Settings: PORT (8080), RUN_DIR (/tmp/gisserverweb), KEEP_RUN=1 (start on the run folder as it is).
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-8080}"
RUN_DIR="${RUN_DIR:-/tmp/gisserverweb}"
FCGI_PORT=$((PORT + 1000))

stop() {
  if [ -f "$RUN_DIR/nginx.pid" ]; then kill "$(cat "$RUN_DIR/nginx.pid")" 2>/dev/null || true; fi
  if [ -f "$RUN_DIR/fastcgi.pid" ]; then kill "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null || true; fi
  rm -f "$RUN_DIR/nginx.pid" "$RUN_DIR/fastcgi.pid"
}

if [ "${1:-}" = "stop" ]; then
  stop
  echo "stopped"
  exit 0
fi

dotnet build ESRI.ArcGIS.REST/ESRI.ArcGIS.REST.csproj -nologo -v q
dotnet build ESRI.ArcGIS.Manager.Web/ESRI.ArcGIS.Manager.Web.csproj -nologo -v q
stop
# KEEP_RUN=1 keeps a run folder that is there already, e.g. one the post-install program configured.
if [ "${KEEP_RUN:-}" != "1" ] || [ ! -d "$RUN_DIR/site" ]; then
  rm -rf "$RUN_DIR"
  mkdir -p "$RUN_DIR"
  cp -r site "$RUN_DIR/site"
  cp -r instance "$RUN_DIR/instance"
fi
mkdir -p "$RUN_DIR/logs"
mkdir -p "$RUN_DIR/instance/rest/bin"
cp ESRI.ArcGIS.REST/bin/Debug/net48/*.dll "$RUN_DIR/instance/rest/bin/"
mkdir -p "$RUN_DIR/instance/Manager/bin"
cp ESRI.ArcGIS.Manager.Web/bin/Debug/net48/*.dll "$RUN_DIR/instance/Manager/bin/"
# The geometry packages (the GIS server stand-in's engine) where the Manager's web.config probes.
mkdir -p "$RUN_DIR/instance/Manager/bin/geometry"
cp ESRI.ArcGIS.REST/bin/Debug/net48/{NetTopologySuite,ProjNET,System.*}.dll "$RUN_DIR/instance/Manager/bin/geometry/"
# The REST app builds its absolute URLs with the port that rest.config names.
sed -i -e "/<Port>[0-9]*<\/Port>/d" -e "s#</Config>#  <Port>$PORT</Port>\n</Config>#" "$RUN_DIR/instance/rest/rest.config"
# The Manager's token service URL takes its port from the security app's HttpPort.
sed -i -E "s#(<add key=\"HttpPort\" value=\")[0-9]*\"#\1$PORT\"#" "$RUN_DIR/instance/Security/web.config"
# The SOAP url (the layer files name it) as the post-install program writes it, unless the config has one.
grep -q "<SoapUrl>" "$RUN_DIR/instance/rest/rest.config" || \
  sed -i "s#</ServerName>#&\n    <SoapUrl>http://127.0.0.1:$PORT/ArcGIS/services</SoapUrl>#" "$RUN_DIR/instance/rest/rest.config"
# The site's server directories get absolute urls on this port (the REST app downloads from them), and
# nginx serves the output, cache and jobs directories at those urls.
sed -i -E "s#(<ServerDirectory [^>]*url=\")(http://127\.0\.0\.1:[0-9]+)?/#\1http://127.0.0.1:$PORT/#" "$RUN_DIR/site/site.xml"
DIR_LOCATIONS=$(sed -n -E "s#.*<ServerDirectory path=\"([^\"/][^\"]*)\" type=\"esriSDT(Output|Cache|Jobs)\" url=\"http://127\.0\.0\.1:[0-9]+(/[^\"]*)\".*#    location \3/ { alias $RUN_DIR/site/\1/; }#p" "$RUN_DIR/site/site.xml")

export GIS_SITE_DIR="$RUN_DIR/site"
export MONO_IOMAP=all
nohup fastcgi-mono-server4 --applications="/ArcGIS/rest:$RUN_DIR/instance/rest,/ArcGIS/Manager:$RUN_DIR/instance/Manager" \
  --socket="tcp:127.0.0.1:$FCGI_PORT" --logfile="$RUN_DIR/logs/fastcgi.log" \
  > "$RUN_DIR/logs/fastcgi.out" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"

cat > "$RUN_DIR/nginx.conf" <<EOF
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/logs/error.log;
events {}
http {
  include /etc/nginx/mime.types;
  access_log $RUN_DIR/logs/access.log;
  client_body_temp_path $RUN_DIR/logs/body;
  fastcgi_temp_path $RUN_DIR/logs/fastcgi;
  proxy_temp_path $RUN_DIR/logs/proxy;
  uwsgi_temp_path $RUN_DIR/logs/uwsgi;
  scgi_temp_path $RUN_DIR/logs/scgi;
  server {
    listen 127.0.0.1:$PORT;
$DIR_LOCATIONS
    location /ArcGIS/kml/ { alias $RUN_DIR/instance/kml/; }
    location /ArcGIS/ {
      alias $RUN_DIR/instance/;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$request_filename;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
EOF
nginx -c "$RUN_DIR/nginx.conf" -g "daemon on;"

URL="http://127.0.0.1:$PORT/ArcGIS/rest/services"
for i in $(seq 60); do
  curl -sf -o /dev/null "$URL" && break
  sleep 1
done
echo "REST services directory: $URL"
echo "Manager: http://127.0.0.1:$PORT/ArcGIS/Manager/Default.aspx"
