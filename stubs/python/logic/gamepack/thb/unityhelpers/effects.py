# Stand-in for the game's Python logic (not the real thing): tags and the card migration program the
# C# GameEffects runs (opcodes as its MigrateOpcode enum).
NOP, DUP, GET, CREATE, MOVE, FADE, GRAY, UNGRAY, FATETELL, SHOW, UNSHOW, HAND, DECK, DROP, PORT0 = range(15)


def get_display_tags(ch):
    tags = [k for k in sorted(ch.tags) if ch.tags[k]]
    return tags + [c.ui_meta.tag for c in ch.fatetell if getattr(c.ui_meta, 'tag', None)]


def _area(g, cl):
    if cl is None or cl.type == 'deck':
        return DECK
    if cl.owner is None:
        return DROP
    if cl.owner is g.me and cl.type in ('cards', 'showncards'):
        return HAND
    return PORT0 + g.players.index(cl.owner)


def card_migration_instructions(g, arg):
    """arg: (action or None, cards, from card list, to card list)"""
    from gamepack.thb.actions import DropCards, Fatetell
    act, cards, src, dst = arg
    sa, da = _area(g, src), _area(g, dst)
    out = []
    for c in cards:
        ops = [FATETELL] * isinstance(act, Fatetell) + [GRAY] * isinstance(act, DropCards)
        if sa == DROP and da != DROP:
            ops.append(UNGRAY)
        if da == HAND and dst.type == 'showncards':
            ops.append(SHOW)
        elif sa == HAND and src.type == 'showncards':
            ops.append(UNSHOW)
        if da >= PORT0 or da == DECK:
            ops.append(FADE)
        out += [c, sa, GET if sa in (HAND, DROP) else CREATE] + [DUP] * len(ops) + [da, MOVE] + ops
    return out
