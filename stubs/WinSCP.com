#!/usr/bin/env bash
# Stand-in for WinSCP.com, WinSCP's command-line client, which runs on Windows only. It reads a
# WinSCP script from standard input and hands the transfers to curl (SFTP or FTP). It knows only
# what DiscoMAR sends: /log=<file>, option, open, ls, get [-delete], put [-delete]. It stops at
# the first failure (exit code 1) and writes an XML log in WinSCP's session namespace. Like
# WinSCP, it prints what ls lists on standard output.
log=/dev/null
for arg in "$@"; do
  case "$arg" in /log=*) log=${arg#/log=} ;; esac
done
entries=""

xml() { local s=${1//&/&amp;}; s=${s//</&lt;}; s=${s//>/&gt;}; printf '%s' "${s//\"/&quot;}"; }

finish() {
  printf '<?xml version="1.0" encoding="UTF-8"?>\n<session xmlns="http://winscp.net/schema/session/1.0">\n%s</session>\n' "$entries" > "$log"
  exit "$1"
}

fail() {
  entries+="  <failure><message>$(xml "$1")</message></failure>"$'\n'
  finish 1
}

# Splits a line into words as WinSCP does: double quotes group, "" inside quotes stands for one
# quote, and a quote left open runs to the end of the line.
split() {
  words=(); local line=$1 word="" quoted=0 started=0 i c
  for ((i = 0; i < ${#line}; i++)); do
    c=${line:i:1}
    if [ "$c" = '"' ]; then
      if [ $quoted = 1 ] && [ "${line:i+1:1}" = '"' ]; then word+='"'; i=$((i + 1))
      else quoted=$((1 - quoted)); started=1; fi
    elif [ $quoted = 0 ] && [[ "$c" = [[:space:]] ]]; then
      [ $started = 1 ] && words+=("$word"); word=""; started=0
    else word+=$c; started=1; fi
  done
  [ $started = 1 ] && words+=("$word")
}

urldecode() { local s=${1//+/ }; printf '%b' "${s//%/\\x}"; }

# The remote path as curl wants it after the host: WinSCP takes / and \ alike, from the root.
remote() {
  local p=${1//\\//}
  p=/${p#/}
  if [ "$scheme" = ftp ]; then printf '%s' "/%2F${p#/}"; else printf '%s' "$p"; fi
}

fetch() { curl -sS "${auth[@]}" "$@" 2>&1 >/dev/null; }

while IFS= read -r line || [ -n "$line" ]; do
  split "${line%$'\r'}"
  [ ${#words[@]} = 0 ] && continue
  command=${words[0]}; args=("${words[@]:1}")
  case "$command" in
    option) ;;
    open)
      url=${args[0]}; key=""
      for a in "${args[@]:1}"; do case "$a" in -hostkey=*) key=${a#-hostkey=} ;; esac; done
      scheme=$(printf '%s' "${url%%://*}" | tr '[:upper:]' '[:lower:]'); rest=${url#*://}
      userinfo=${rest%@*}; address=${rest##*@}
      auth=(-u "$(urldecode "${userinfo%%:*}"):$(urldecode "${userinfo#*:}")")
      base="$scheme://$address"
      if [ "$scheme" = sftp ]; then
        auth+=(-k)
        if [ "$key" != "*" ]; then
          fingerprint=${key##*SHA256:}; fingerprint=${fingerprint##* }
          [ -n "$fingerprint" ] || fail "Host key wasn't verified!"
          auth+=(--hostpubsha256 "$fingerprint")
        fi
      fi
      error=$(fetch --list-only "$base/") || fail "Connection failed. $error"
      ;;
    ls)
      dir=$(remote "${args[0]:-/}"); dir=${dir%/}/
      names=$(curl -sS "${auth[@]}" --list-only "$base$dir" 2>&1) || fail "Error listing directory '${args[0]}'. $names"
      entries+="  <ls><files>"$'\n'
      while IFS= read -r name; do
        name=${name%$'\r'}
        [ -n "$name" ] || continue
        entries+="    <file><filename value=\"$(xml "$name")\"/></file>"$'\n'
        printf '%s\n' "$name"
      done <<< "$names"
      entries+="  </files></ls>"$'\n'
      ;;
    get|put)
      delete=0
      [ "${args[0]}" = -delete ] && { delete=1; args=("${args[@]:1}"); }
      if [ "$command" = get ]; then
        from=$(remote "${args[0]}"); to=${args[1]//\\//}
        after=(); [ $delete = 1 ] && { [ "$scheme" = sftp ] && after=(-Q "-rm $from") || after=(-Q "-DELE /${from#/%2F}"); }
        error=$(fetch -o "$to" "${after[@]}" "$base$from") || fail "Error transferring file '${args[0]}'. $error"
      else
        from=${args[0]//\\//}; to=$(remote "${args[1]}")
        error=$(fetch -T "$from" "$base$to") || fail "Error transferring file '${args[0]}'. $error"
        [ $delete = 1 ] && rm -f "$from"
      fi
      entries+="  <$command><filename value=\"$(xml "${args[0]}")\"/><result success=\"true\"/></$command>"$'\n'
      ;;
    *) fail "Unknown command '$command'." ;;
  esac
done
finish 0
