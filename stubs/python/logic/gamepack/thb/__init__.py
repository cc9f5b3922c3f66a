# Stand-in for the game's Python logic (not the real thing): the card game package.
