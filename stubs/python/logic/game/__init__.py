# Stand-in for the game's Python logic (not the real thing): the engine-side package.
