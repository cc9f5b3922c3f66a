# Stand-in for the game's Python logic (not the real thing): settings the client reads.
# Server node id -> display name (speaker messages name the node they come from).
ServerNames = {
    'alpha': 'Alpha',
    'beta': 'Beta',
    'gamma': 'Gamma',
}
