#!/usr/bin/env bash
# Builds the solution and runs every test inside a network namespace made here, so nothing the
# tests send can leave this machine. Needs root and iproute2 (ip). Arguments go on to dotnet test.
set -euo pipefail
cd "$(dirname "$0")/.."
# Restore and build need the package registry, so they run outside the namespace.
dotnet build IxviVelStudio2.sln
ns="ixvivel-test-$$"
ip netns add "$ns"
trap 'ip netns del "$ns"' EXIT
ip netns exec "$ns" ip link set lo up
# The FieldBus tests' LAN, inside the namespace only: fbpc0 is the PC's card, fbmod0 holds the
# module stand-in; it takes the broadcasts that come from fbpc0's (local) address.
ip netns exec "$ns" ip link add fbpc0 type veth peer name fbmod0
ip netns exec "$ns" ip addr add 10.77.0.1/24 dev fbpc0
ip netns exec "$ns" ip addr add 10.77.0.2/24 dev fbmod0
ip netns exec "$ns" ip link set fbpc0 up
ip netns exec "$ns" ip link set fbmod0 up
ip netns exec "$ns" sysctl -qw net.ipv4.conf.fbmod0.accept_local=1
ip netns exec "$ns" dotnet test IxviVelStudio2.sln --no-build "$@"
