#!/usr/bin/env python3
"""Plays challenge level 1 through ./run.sh's run protocol, reading `screen` to see the grid: it drops each
tray crystal beside crystals of its colour and taps every cluster of three or more, until the level ends.
Then it goes home to the level select and prints that screen.   python3 tests/scripts/challenge_player.py"""
import re, subprocess, sys, os

ROOT = os.path.dirname(os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
BS = 673.75 / 6
game = subprocess.Popen([os.environ.get("RUN", os.path.join(ROOT, "run.sh"))], stdin=subprocess.PIPE, stdout=subprocess.PIPE, text=True)

def send(*lines):
    game.stdin.write("\n".join(lines) + "\n")
    game.stdin.flush()

def screen():
    send("screen")
    out = []
    for line in game.stdout:
        out.append(line.rstrip("\n"))
        if line.startswith("effects volume"):
            return out

def cell_at(x, y):
    c, r = 8 - int(round((x + 5 - 186.15) / BS)), int(round((y - 168.1) / BS))
    return (c, r) if 0 <= c < 9 and 0 <= r < 6 and abs(x + 5 - 186.15 - (8 - c) * BS) < 20 else None

def read(lines):
    """The grid's crystals ('E' for an empty block) and the crystal on the burner."""
    grid, held = {}, None
    for line in lines:
        m = re.match(r"\s+SpriteTile game_atlas_objects.png\S* tile \((\d+),(\d+)\) at \((-?\d+),(-?\d+)\)", line)
        if not m:
            continue
        n, x, y = int(m[2]) * 19 + int(m[1]), int(m[3]), int(m[4])
        if (x, y) == (1140, 455):
            held = n // 7 + 1 if n < 35 else n - 114 if 115 <= n <= 119 else held
            continue
        cell = cell_at(x, y)
        if cell is None:
            continue
        if 120 <= n <= 124:
            grid.setdefault(cell, "E")
        elif 146 <= n <= 150:
            grid[cell] = n - 145
        elif 35 <= n <= 114:
            grid[cell] = (n - 19) // 16
    return grid, held

def cluster(grid, start):
    seen, todo = {start}, [start]
    while todo:
        c, r = todo.pop()
        for nb in ((c + 1, r), (c - 1, r), (c, r + 1), (c, r - 1)):
            if nb not in seen and grid.get(nb) == grid[start]:
                seen.add(nb)
                todo.append(nb)
    return seen

def point(cell):
    # Left of the cell's centre: the burner's touch area covers the right part of the bottom column.
    return "%d %d" % (135 + BS * (8.3 - cell[0]), 112 + BS * (cell[1] + 0.5))

send("wait 1100", "tap 800 375", "wait 60", "tap 651 375", "wait 120", "tap 300 232", "wait 30", "tap 965 735", "wait 700")
last, refused = None, {}
while True:
    lines = screen()
    if any("challenge_complete.png" in l or "try_again.png" in l for l in lines):
        break
    grid, held = read(lines)
    crystals = [cell for cell, t in grid.items() if t != "E"]
    popped = False
    for cell in crystals:
        if len(cluster(grid, cell)) >= 3:
            send("tap " + point(cell), "wait 20")
            popped, last = True, None
            break
    if popped:
        continue
    if last is not None and grid.get(last) == "E":
        refused[last] = 10
    refused = {cell: n - 1 for cell, n in refused.items() if n > 1}
    empties = [cell for cell, t in grid.items() if t == "E" and cell not in refused]
    if not empties or held is None:
        send("wait 20")
        continue
    def fit(e):
        near = [grid.get(nb) for nb in ((e[0] + 1, e[1]), (e[0] - 1, e[1]), (e[0], e[1] + 1), (e[0], e[1] - 1))]
        return 10 * near.count(held) - sum(t not in (None, "E", held) for t in near) - e[0]
    best = max(empties, key=fit)
    # A crystal that fits nowhere waits for more empty blocks to choose from.
    if fit(best) < 0 and len(empties) < 4:
        send("wait 20")
        continue
    last = best
    send("down 1160 455", "move " + point(best), "up " + point(best), "wait 10")
send("wait 400")
print("\n".join(screen()))
send("tap 953 247", "wait 400")
print("\n".join(screen()))
game.stdin.close()
game.wait()
