# Shared by start.sh and test.sh: install what is missing, build, and host a site folder on
# Debian's fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
SITE="$ROOT/002_UploadControlForAspNetTestApp/src"

install_missing() {
    local want=()
    command -v mono >/dev/null || want+=(mono-complete)
    command -v fastcgi-mono-server4 >/dev/null || want+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || want+=(nginx-light)
    [ -n "$NEED_CHROMIUM" ] && ! [ -x /usr/bin/chromium ] && want+=(chromium)
    if [ ${#want[@]} -gt 0 ]; then
        apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${want[@]}"
    fi
    [ -d "$ROOT/node_modules/jquery" ] || (cd "$ROOT" && npm ci --no-audit --no-fund)
}

build() {
    dotnet build "$ROOT/002_UploadControlForAspNetTestApp/UploadControlForAspNetTestApp.csproj" -nologo -v q || return 1
    mkdir -p "$SITE/Scripts"
    cp "$ROOT/node_modules/jquery/dist/jquery.js" "$SITE/Scripts/jquery.js"
}

free_port() {
    python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'
}

# serve SITE_FOLDER PORT RUN_FOLDER: starts both servers in the background, sets HOST_PIDS,
# and waits until the port answers.
serve() {
    local site="$1" port="$2" run="$3" fcgi
    fcgi="$(free_port)"
    mkdir -p "$run"
    # nginx's workers write request bodies here, so it must be open to them wherever the checkout lies.
    HOST_TEMP="$(mktemp -d)"
    chmod 755 "$HOST_TEMP"
    cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { }
http {
    access_log off;
    client_max_body_size 0;
    client_body_temp_path $HOST_TEMP/body;
    proxy_temp_path $HOST_TEMP/proxy;
    fastcgi_temp_path $HOST_TEMP/fastcgi;
    uwsgi_temp_path $HOST_TEMP/uwsgi;
    scgi_temp_path $HOST_TEMP/scgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            root $site;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
    (cd "$site" && exec fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:$fcgi) > "$run/mono.log" 2>&1 &
    HOST_PIDS="$!"
    nginx -c "$run/nginx.conf" -p "$run" > "$run/nginx.log" 2>&1 &
    HOST_PIDS="$HOST_PIDS $!"
    for _ in $(seq 1 60); do
        case "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Web.config")" in
            000|502) ;;
            *) return 0 ;;
        esac
        sleep 1
    done
    echo "the host did not answer on port $port" >&2
    return 1
}

stop_host() {
    [ -n "$HOST_PIDS" ] && kill $HOST_PIDS 2>/dev/null
    wait $HOST_PIDS 2>/dev/null
    HOST_PIDS=""
    [ -n "$HOST_TEMP" ] && rm -rf "$HOST_TEMP"
    HOST_TEMP=""
}
