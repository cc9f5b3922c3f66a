# Stand-in for the interpreter's stdlib `encodings` package (bare IronPython has none); nothing is needed from it.
aliases = {}
