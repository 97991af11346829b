#!/bin/sh
# The video player that types.xml names: records the arguments it is started with, one line per start,
# in played.txt beside it.
echo "$@" >> "$(dirname "$0")/played.txt"
