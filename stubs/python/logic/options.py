# Stand-in for the game's Python logic (not the real thing): start-up options, set by WarpGateController.
no_update = False
no_crashreport = False
show_hidden_mode = False
