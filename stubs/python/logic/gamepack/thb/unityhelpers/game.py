# Stand-in for the game's Python logic (not the real thing): mode names and identities for the C#.


def modename2display(name):
    from gamepack import gamemodes
    return gamemodes[name].ui_meta.name


def get_identity_def(g):
    return list(g.ui_meta.identities)


def lookup_identity(g, ch):
    """(name, display) of the identity I can see on ch, ('hidden', ...) otherwise"""
    i = getattr(ch, 'identity', None)
    if i is None:
        return None
    if ch is g.me or i.revealed or i.public:
        return (i.name, i.display)
    return g.ui_meta.identities[0]


def get_revealed_identity_def(g, act, player, ch):
    t = act.target
    if (t is player or t is ch) and (act.to is None or g.me in act.to):
        return (t.identity.name, t.identity.display)
    return None
