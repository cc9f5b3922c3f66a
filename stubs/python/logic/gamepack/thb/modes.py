# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): the game modes, each a game class holding
# the model the C# reads (players, me, deck, dropped cards, winners, identities).
from game.autoenv import Game
from game.base import Obj
from gamepack.thb.cards import CardList, classes as card_classes
from gamepack.thb.cards import equipment  # noqa: F401 (registers the equipment cards)
from gamepack.thb.characters import CHARACTERS

DECK = ['AttackCard', 'GrazeCard', 'HealCard', 'AttackCard', 'RejectCard', 'HarvestCard', 'GrazeCard',
        'HakkeroCard', 'AttackCard', 'WineCard', 'DuelCard', 'UFOCard', 'GrazeCard', 'SealingArrayCard',
        'AttackCard', 'GreenUFOCard', 'MaidenCostumeCard', 'RejectCard', 'RoukankenCard', 'YinYangOrbCard',
        'HealCard']


def _idents(*l):
    return dict(identities=list(l), identity_table=dict((i, d) for i, (n, d) in enumerate(l)))


class THBGame(Game, Obj):
    n_persons = 0
    ui_meta = Obj(name='', logo='', **_idents(('hidden', u'？')))
    seat_identities = [0]
    public = ()  # identity types everyone sees

    def __init__(self, gameid, name):
        Obj.__init__(self, gameid=gameid, name=name, players=[], me=None, winners=[], inputs=[],
                     current_turn=None, deck=Obj(cards=CardList(None, 'deck')),
                     droppedcards=CardList(None, 'droppedcard'))
        for i in range(52):
            c = card_classes[DECK[i % len(DECK)]](i % 4 + 1, i // 4 + 1, self.deck.cards)
            self.deck.cards.append(c)

    def __repr__(self):
        return '<%s #%s %r>' % (type(self).__name__, self.gameid, self.name)

    def identity(self, t):
        n, d = self.ui_meta.identities[t]
        return Obj(type=t, name=n, display=d, revealed=False, public=t in self.public)

    def seat(self, accounts):
        self.players = []
        for i, a in enumerate(accounts):
            p = CHARACTERS[i % len(CHARACTERS)](a)
            p.identity = self.identity(self.seat_identities[i % len(self.seat_identities)])
            self.players.append(p)

    def get_remaining_characters(self):
        return (-1, -1)


class Identity(THBGame):
    n_persons = 5
    ui_meta = Obj(name=u'标准身份场', logo='thb-modelogo-identity', **_idents(
        ('hidden', u'？'), ('attacker', u'反贼'), ('accomplice', u'忠臣'), ('curtain', u'内奸'), ('boss', u'主公')))
    seat_identities = [4, 1, 2, 1, 3]
    public = (4,)


class Faith(THBGame):
    n_persons = 6
    ui_meta = Obj(name=u'信仰争夺战', logo='thb-modelogo-faith', **_idents(
        ('hidden', u'？'), ('hakurei', u'博丽'), ('moriya', u'守矢')))
    seat_identities = [1, 2]
    public = (1, 2)

    def __init__(self, gameid, name):
        THBGame.__init__(self, gameid, name)
        self.remaining = [3, 3]  # characters left to each faction (hakurei, moriya)

    def get_remaining_characters(self):
        return tuple(self.remaining)


class Duel(THBGame):
    n_persons = 2
    ui_meta = Obj(name=u'决斗模式', logo='thb-modelogo-duel', **_idents(('hidden', u'？'), ('duelist', u'决斗者')))
    seat_identities = [1]
    public = (1,)
