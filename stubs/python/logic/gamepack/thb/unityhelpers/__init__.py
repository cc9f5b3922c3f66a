# Stand-in for the game's Python logic (not the real thing): helpers the C# client calls.
