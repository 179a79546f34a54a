#!/usr/bin/env bash
# Builds the program, then runs it under Mono on the X display for each case and answers its windows
# with xdotool as a person would. Start it as the README says: xvfb-run -a bash tests/run.sh
cd "$(dirname "$0")/.." || exit 1
dotnet build -o bin -nologo -v q || exit 1
passed=0
failed=0
DIALOG="Desinstalacao Protegida"

start()
{
    timeout 30 mono bin/HelpAgentUninstall.exe "$@" &
    pid=$!
}

# poll SHOWN TITLE: waits, at most 15 s, until a window titled TITLE is shown (SHOWN 1) or gone (0).
poll()
{
    for i in $(seq 75); do
        n=$(xdotool search --onlyvisible --name "^$2\$" 2>/dev/null | wc -l)
        [ $((n > 0)) = "$1" ] && return 0
        sleep 0.2
    done
    return 1
}

# answer TITLE TEXT KEY: waits for the window, types TEXT into it, presses KEY and waits for it to close.
answer()
{
    poll 1 "$1" || return 1
    sleep 0.5
    [ -n "$2" ] && xdotool type --delay 30 "$2"
    xdotool key "$3"
    poll 0 "$1"
}

# finish NAME WANT STEPS: the case passes when its steps (their status) went through and the run,
# given 10 s to end, exited WANT. A window that stays open makes it fail.
finish()
{
    for i in $(seq 50); do
        kill -0 $pid 2>/dev/null || break
        sleep 0.2
    done
    kill $pid 2>/dev/null
    wait $pid
    rc=$?
    if [ "$3" = 0 ] && [ "$rc" = "$2" ]; then
        passed=$((passed + 1))
        echo "ok: $1"
    else
        failed=$((failed + 1))
        echo "FAILED: $1 (steps $3, exit $rc)"
    fi
}

start
answer "HELP Agent" "" Return
finish "notice, no argument: exit 1" 1 $?

start /uninstall
answer "HELP Agent" "" Return
finish "notice, other argument: exit 1" 1 $?

start /VALIDATE
answer "$DIALOG" "errada" Return && answer Erro "" Return && answer "$DIALOG" "help@pc" Return
finish "gate, /VALIDATE: one wrong, then the right password: exit 0" 0 $?

# The empty field and the password in capitals are wrong tries too.
start /validate
answer "$DIALOG" "errada" Return && answer Erro "" Return && answer "$DIALOG" "" Return &&
    answer Erro "" Return && answer "$DIALOG" "HELP@PC" Return && answer Erro "" Return
finish "gate: three wrong tries: exit 1, no fourth dialog" 1 $?

start /validate
answer "$DIALOG" "" Escape
finish "gate: Escape: exit 1 at once, no Erro box" 1 $?

# The executable must not hold the password as plain text (.NET keeps string constants in UTF-16).
python3 -c "import sys; sys.exit('help@pc'.encode('utf-16-le') in open('bin/HelpAgentUninstall.exe', 'rb').read())" &
pid=$!
finish "gate: the password is not in the executable as plain text" 0 0

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
