# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): helpers for whoever runs the example
# host to drive the game with `py LINE` (client.unity.warpgate imports them into its namespace).
# Every event follows from a call and its arguments; `py game_helpers()` lists them.
import gevent
from game.base import Obj, InputTransaction, Irp, emit as _emit
from gamepack.thb import actions, inputlets as _il
from gamepack.thb.cards import Card, classes as _cards
from gamepack.thb.characters import CharChoice, CHARACTERS, classes as _chars


def G():
    """G(): the game I am in (warpgate.current_game())."""
    from client.unity import warpgate
    return warpgate.current_game()


def P(i):
    """P(i): player i in seat order (G().players[i])."""
    return G().players[i]


def ME():
    """ME(): my player (G().me)."""
    return G().me


def gemit(name, arg=None):
    """gemit(name, arg=None): emit any game event of the current game."""
    _emit(G(), name, arg)


def _lists(g):
    l = [g.deck.cards, g.droppedcards]
    for p in g.players:
        l += [p.cards, p.showncards, p.equips, p.fatetell, p.special]
    return l


def C(x, where=None):
    """C(x, where=None): a card by sync id (int) or the first card of a class name (str), looked up in where (a card list) or the deck, dropped cards and every player's lists."""
    for l in [where] if where is not None else _lists(G()):
        for c in l:
            if c.syncid == x or type(c).__name__ == x:
                return c


def _list(g, dst):
    return {'drop': g.droppedcards, 'deck': g.deck.cards}.get(dst, dst) if isinstance(dst, str) else dst


def migrate(cards, dst, act=None):
    """migrate(cards, dst, act=None): move a card or cards to a card list (P(1).cards, P(0).equips, 'drop', 'deck' ...) and emit card_migration (act, cards, from, to) per source list."""
    g = G()
    cards, dst = [cards] if isinstance(cards, Card) else list(cards), _list(g, dst)
    groups = []
    for c in cards:
        for src, l in groups:
            if src is c.resides_in:
                l.append(c)
                break
        else:
            groups.append((c.resides_in, [c]))
    for src, l in groups:
        for c in l:
            if src is not None:
                src.remove(c)
                if src.type == 'equips' and c.equipment_skill in src.owner.skills:
                    src.owner.skills.remove(c.equipment_skill)
            if dst.type == 'equips' and c.equipment_skill:
                dst.owner.skills.append(c.equipment_skill)
            dst.append(c)
            c.resides_in = dst
        _emit(g, 'card_migration', (act, l, src, dst))
    return cards


def _run(act, stages):
    g = G()
    for s in stages.split():
        if s == 'apply':
            act.apply(g)
        _emit(g, 'action_' + s, act)
    return act


def effect(action, source=None, target=None, stages='before apply after', **attrs):
    """effect(action, source=None, target=None, stages='before apply after', **attrs): emit action_before/apply/after of an action (an object, or a class name of gamepack.thb.actions - any other name makes a new Action kind); attrs go on the action (e.g. ui_meta=Obj(effect_string=lambda a: 'text'))."""
    if not isinstance(action, actions.Action):
        g = G()
        cls = getattr(actions, action, None) or type(action, (actions.Action,), {})
        source = source or g.me
        action = cls(source, target or source, **attrs)
    return _run(action, stages)


def deal(player, n=1):
    """deal(player, n=1): player draws n cards from the deck top (DrawCards, card_migration)."""
    act = _run(actions.DrawCards(player, player, amount=n), 'before')
    migrate(G().deck.cards[:n], player.cards, act)
    return _run(act, 'apply after')


def use(src, card, tgt=None):
    """use(src, card, tgt=None): src uses card on tgt: LaunchCard with ray, sound and effect strings; the card goes to the dropped area."""
    act = _run(actions.LaunchCard(src, tgt or src, card=card), 'before')
    migrate(card, 'drop', act)
    return _run(act, 'apply after')


def discard(player, cards):
    """discard(player, cards): player drops cards (DropCards: grayed in the dropped area)."""
    cards = [cards] if isinstance(cards, Card) else list(cards)
    act = actions.DropCards(player, player, cards=cards)
    migrate(cards, 'drop', act)
    return _run(act, 'after')


def equip(player, card):
    """equip(player, card): player equips card (WearEquipment); one of the same category goes to the dropped area; its skill joins player.skills."""
    old = [c for c in player.equips if c.equipment_category == card.equipment_category]
    if old:
        discard(player, old)
    act = _run(actions.WearEquipment(player, player, card=card), 'before')
    migrate(card, player.equips, act)
    return _run(act, 'apply after')


def damage(src, tgt, amount=1):
    """damage(src, tgt, amount=1): Damage (life goes down, hurt animation, effect string, sound)."""
    return effect(actions.Damage(src, tgt, amount=amount))


def heal(tgt, amount=1):
    """heal(tgt, amount=1): Heal (life goes up to maxlife)."""
    return effect(actions.Heal(tgt, tgt, amount=amount))


def die(player):
    """die(player): Death (player.dead = True)."""
    return effect(actions.Death(player, player))


def turn(player):
    """turn(player): PlayerTurn before and apply (turn mark), then action_stage_action."""
    act = _run(actions.PlayerTurn(player, player), 'before apply')
    gemit('action_stage_action', player)
    return act


def fatetell(player, card=None):
    """fatetell(player, card=None): player's fatetell with card (default the deck top): card_migration to the dropped area with the fatetell mark, then the fatetell prompt; succeeded when the card is red."""
    card = card or G().deck.cards[0]
    act = _run(actions.Fatetell(player, player, card=card, succeeded=card.color == 5), 'before')
    migrate(card, 'drop', act)
    gemit('fatetell', act)
    return _run(act, 'after')


def pindian(a, b, ca=None, cb=None):
    """pindian(a, b, ca=None, cb=None): a and b compare cards (default their first hand cards): Pindian before, then one a frame: pindian_card_chosen twice, pindian_card_revealed with the cards dropped and after (a wins with the higher number)."""
    ca, cb = ca or a.cards[0], cb or b.cards[0]
    act = _run(actions.Pindian(a, b, source_card=ca, target_card=cb), 'before')
    act.succeeded = ca.number > cb.number

    def rest():
        gemit('pindian_card_revealed', act)
        migrate([ca, cb], 'drop', act)
        _run(act, 'after')
    # one step a frame, as the players choose in turn
    steps = [lambda: gemit('pindian_card_chosen', (a, ca)), lambda: gemit('pindian_card_chosen', (b, cb)), rest]
    for i, f in enumerate(steps):
        gevent.spawn_later(0.00005 * (i + 2) - 1e-9, f)
    return act


def reveal_identity(player, to=None):
    """reveal_identity(player, to=None): RevealIdentity of player to the players in to (None: everyone)."""
    return effect(actions.RevealIdentity(player, player, to=to))


def tag(player, name, on=True):
    """tag(player, name, on=True): set a tag sprite name on player (get_display_tags) and emit a Tag action so tags refresh."""
    player.tags[name] = on
    return effect(actions.Tag(player, player), stages='before')


def roll(player):
    """roll(player): game_roll_result for player (the highest roll)."""
    gemit('game_roll_result', player)


def reseat(order=None):
    """reseat(order=None): reorder G().players by seat indexes (default reversed) and emit reseat."""
    g = G()
    old = list(g.players)
    g.players[:] = [old[i] for i in order] if order else old[::-1]
    gemit('reseat', (old, list(g.players)))


def showcards(player, cards=None):
    """showcards(player, cards=None): player shows cards (default the hand) to everyone."""
    gemit('showcards', (player, list(player.cards if cards is None else cards)))


def switch_character(player, name):
    """switch_character(player, name): player becomes the character class name (cards, identity, account kept); in Faith mode the faction's remaining count drops."""
    g = G()
    new = _chars[name](player.account)
    for t in ('cards', 'showncards', 'equips', 'fatetell', 'special'):
        l = getattr(player, t)
        l.owner = new
        setattr(new, t, l)
    new.showncardlists = [new.showncards, new.fatetell, new.special]
    new.skills += [c.equipment_skill for c in new.equips if c.equipment_skill]
    new.identity = player.identity
    g.players[g.players.index(player)] = new
    if g.me is player:
        g.me = new
    rem = getattr(g, 'remaining', None)
    if rem and rem[new.identity.type - 1] > 0:
        rem[new.identity.type - 1] -= 1
    gemit('switch_character', (player, new))
    return new


def live():
    """live(): show every seated character (switch_character with the same object) and emit game_live."""
    for p in G().players:
        gemit('switch_character', (p, p))
    gemit('game_live', None)


def _mapping(players, chars):
    chs = [CharChoice(_chars[n] if isinstance(n, str) else n) for n in chars]
    return dict((p, chs) for p in players)


def begin(name, involved=None, kind=None, chars=None, n=None, **attrs):
    """begin(name, involved=None, kind=None, chars=None, n=None, **attrs): begin an input transaction (involving everyone by default); a girl kind gets mapping (each involved player -> choices of chars, default all characters), a harvest kind gets cards (n from the deck top, default one per player); attrs go on it."""
    g = G()
    t = InputTransaction(g, name, involved or g.players, **attrs)
    kind = kind or _il.TRANS.get(name)
    if kind == 'girl' and getattr(t, 'mapping', None) is None:
        t.mapping = _mapping(t.involved, chars or CHARACTERS)
    if kind == 'harvest' and getattr(t, 'cards', None) is None:
        t.cards = list(g.deck.cards[:n or len(g.players)])
    _emit(g, 'user_input_transaction_begin', t)
    return t


def prompt(trans, kind=None, actor=None, timeout=25, **attrs):
    """prompt(trans, kind=None, actor=None, timeout=25, **attrs): ask actor (default me) an inputlet of kind (default from the transaction name): user_input_start, and user_input with an irp when the actor is me."""
    g = trans.game
    actor = actor or g.me
    kind = kind or _il.TRANS.get(trans.name, 'action')
    d = attrs
    if kind == 'passive':
        d.setdefault('card_cls', 'GrazeCard')
    elif kind == 'reject':
        d.setdefault('card_cls', 'RejectCard')
        d.setdefault('initiator', actions.AskForReject(
            actor, actor, target_act=d.pop('target_act', None) or actions.Action(actor, actor)))
    elif kind == 'option':
        ini = d.setdefault('initiator', actions.Action(actor, actor))
        if 'buttons' in d:
            ini.ui_meta = Obj(choose_option_buttons=d.pop('buttons'), choose_option_prompt=d.pop('prompt', u'请选择'))
    elif kind == 'sorter':
        d.setdefault('mapping', _mapping(trans.involved, d.pop('chars', CHARACTERS)))
    elif kind == 'card':
        d.setdefault('cards', list(actor.cards))
    elif kind == 'peer':
        d.setdefault('target', g.players[(g.players.index(actor) + 1) % len(g.players)])
    elif kind == 'harvest':
        d.setdefault('cards', trans.cards)
    elif kind in ('hopemask', 'prophet'):
        d.setdefault('cards', list(g.deck.cards[:d.pop('n', 5)]))
    elif kind == 'dialog':
        d.setdefault('character', actor)
        d.setdefault('dialog', u'……')
    ilet = _il.KINDS[kind](trans, actor, timeout, **d)
    trans.pending.append(ilet)
    g.inputs.append(ilet)
    _emit(g, 'user_input_start', (trans, ilet))
    if actor is g.me:
        _emit(g, 'user_input', (trans, ilet, Irp(ilet)))
    return ilet


def ask(name, kind=None, actor=None, timeout=25, involved=None, **attrs):
    """ask(name, kind=None, actor=None, timeout=25, involved=None, **attrs): begin transaction name involving actor (default me) and prompt it; it ends by itself when the input finishes. Kinds: action passive reject option girl card peer harvest hopemask prophet dialog sorter (default from the name). Returns the inputlet (.trans is the transaction)."""
    kind = kind or _il.TRANS.get(name, 'action')
    ta = dict((k, attrs.pop(k)) for k in ('chars', 'n', 'mapping', 'cards') if k in attrs) \
        if kind in ('girl', 'harvest') else {}
    t = begin(name, involved or [actor or G().me], kind, **ta)
    t.auto_end = True
    return prompt(t, kind, actor, timeout, **attrs)


def done(ilet, value=None):
    """done(ilet, value=None): finish an inputlet (another player's answer): user_input_finish, and the transaction end when it was made by ask."""
    ilet.finish(value)


def feedback(trans, name, value):
    """feedback(trans, name, value): user_input_transaction_feedback, e.g. ('girl_chosen', (player, choice)), ('harvest_choose', card)."""
    _emit(trans.game, 'user_input_transaction_feedback', (trans, name, value))


def end_transaction(trans):
    """end_transaction(trans): user_input_transaction_end."""
    trans.end()


def game_helpers():
    """game_helpers(): list the game driver helpers with their docs."""
    for n in __all__:
        f = globals()[n]
        if callable(f) and f.__doc__:
            print(f.__doc__)


__all__ = ['G', 'P', 'ME', 'C', 'gemit', 'migrate', 'effect', 'deal', 'use', 'discard', 'equip', 'damage',
           'heal', 'die', 'turn', 'fatetell', 'pindian', 'reveal_identity', 'tag', 'roll', 'reseat',
           'showcards', 'switch_character', 'live', 'begin', 'prompt', 'ask', 'done', 'feedback',
           'end_transaction', 'game_helpers', 'Obj', 'actions']
