#!/usr/bin/env bash
# The host's part for the dialog: builds the plug-in into a site folder laid out as SharePoint's
# /_layouts, serves it with mono-fastcgi-server4 behind nginx-light on 127.0.0.1 (port PORT, 8080 by
# default), prints the dialog's URL, and stops when its input ends (Ctrl-D) or on Ctrl-C.
set -e
cd "$(dirname "$0")/.."
site=$PWD/.site
port=${PORT:-8080}
dotnet build example -o "$site/bin" -v q -nologo >&2
ln -sfn bin/TEMPLATE/Layouts "$site/_layouts"
cat > "$site/web.config" <<CONFIG
<configuration><system.web><httpRuntime requestValidationMode="2.0" /><pages validateRequest="false"><controls>
<add tagPrefix="Nintex" namespace="Nintex.Workflow.ServerControls" assembly="Stubs" />
</controls></pages></system.web></configuration>
CONFIG
cat > "$site/nginx.conf" <<CONFIG
daemon off; pid $site/nginx.pid; error_log $site/nginx.log;
events {}
http { access_log off; server { listen 127.0.0.1:$port; root $site; location / {
    include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    fastcgi_pass 127.0.0.1:$((port + 1)); } } }
CONFIG
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1)) > "$site/fastcgi.log" 2>&1 &
nginx -c "$site/nginx.conf" &
echo "http://127.0.0.1:$port/_layouts/NintexWorkflow/CustomActions/VTGetListITemAttachmentAction/VTListItemGetAttachmentActionDialog.aspx"
cat > /dev/null
