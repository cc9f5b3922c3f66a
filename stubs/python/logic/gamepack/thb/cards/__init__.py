# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): cards, skills (skills are card classes
# too, as the C# reads them through the same proxy) and card lists.
from game.base import Obj

SPADE, HEART, CLUB, DIAMOND, RED, BLACK = 1, 2, 3, 4, 5, 6
_ids = [0]
classes = {}  # class name -> card or skill class
order = []  # the same classes in the order they were made


def rank(n):
    return {1: 'A', 11: 'J', 12: 'Q', 13: 'K'}.get(n, str(n))


def cname(p):
    return u'|c208020ff【%s】|r' % p.ui_meta.char_name


class Card(Obj):
    suit = number = color = syncid = 0
    category = []
    card_usage = usage = 'launch'
    distance = 1
    equipment_category = None
    equipment_skill = None
    group_effect = no_drop = False
    skill_category = []
    target = 'none'  # 'none', 'self', 'other' (one other player) or 'unusable'
    sound = None
    cards_needed = None

    def __init__(self, suit=0, number=0, resides_in=None):
        Obj.__init__(self, suit=suit, number=number, resides_in=resides_in)
        self.color = RED if suit in (HEART, DIAMOND) else BLACK if suit in (SPADE, CLUB) else 0
        _ids[0] += 1
        self.syncid = _ids[0]

    def __repr__(self):
        return '<%s %s%s #%d>' % (type(self).__name__, ' SHCD'[self.suit], rank(self.number), self.syncid)

    def text(self):
        return u'|c0000ffff%s%s %s|r' % (u' ♠♥♣♦'[self.suit].strip(), self.number and rank(self.number) or '',
                                         self.ui_meta.name)


class Skill(Card):
    skill_category = ['character', 'active']
    cards_needed = 0


class CardList(list):
    ui_meta = Obj(lookup={'cards': u'手牌区', 'showncards': u'明牌区', 'equips': u'装备区',
                          'fatetell': u'判定区', 'special': u'特殊区', 'deck': u'牌堆',
                          'droppedcard': u'弃牌堆'})

    def __init__(self, owner, type):
        list.__init__(self)
        self.owner, self.type = owner, type

    def __repr__(self):
        return '<CardList %s of %r: %d>' % (self.type, self.owner, len(self))


def _valid(cls):
    def is_action_valid(g, cl, tl, params=None):
        n = cls.ui_meta.name
        if cls.target == 'unusable':
            return (False, u'你不能主动使用%s' % n)
        if cls.cards_needed is not None and len(cl) != cls.cards_needed:
            return (False, u'%s：请选择%d张牌' % (n, cls.cards_needed))
        if cls.target == 'other':
            tl = [p for p in tl if p is not g.me and not p.dead]
            if len(tl) != 1:
                return (False, u'请选择%s的目标' % n)
            return (True, u'对%s使用%s' % (cname(tl[0]), n))
        return (True, u'使用%s' % n)
    return is_action_valid


def _clickable(cls):
    def clickable(g):
        return 'passive' not in cls.skill_category and any(
            getattr(i, 'acting', False) and i.actor is g.me for i in getattr(g, 'inputs', []))
    return clickable


def make(base, clsname, name, image='', desc='', meta=None, **attrs):
    """a card or skill class with its ui_meta"""
    cls = type(clsname, (base,), attrs)
    m = Obj(name=name, image=image, description=desc, is_action_valid=_valid(cls))
    if issubclass(cls, Skill):
        m.clickable, m.params_ui, m.no_display = _clickable(cls), None, False
    m.__dict__.update(meta or {})
    cls.ui_meta = m
    classes[clsname] = cls
    order.append(cls)
    return cls


AttackCard = make(Card, 'AttackCard', u'弹幕', 'thb-card-attack', u'出牌阶段对一名其他角色使用，对其造成1点伤害。',
                  target='other', category=['basic'], sound='thb-cv-card_attack')
GrazeCard = make(Card, 'GrazeCard', u'擦弹', 'thb-card-graze', u'抵消一张弹幕的效果。',
                 target='unusable', category=['basic'], card_usage='use')
HealCard = make(Card, 'HealCard', u'麻薯', 'thb-card-heal', u'回复1点体力。', target='self',
                category=['basic'], sound='thb-cv-card_heal')
WineCard = make(Card, 'WineCard', u'酒', 'thb-card-wine', u'下一张弹幕伤害+1。', target='self', category=['basic'])
RejectCard = make(Card, 'RejectCard', u'好人卡', 'thb-card-reject', u'抵消一张符卡对一名角色的效果。',
                  target='unusable', category=['spellcard', 'instant_spellcard'], meta={
                      'has_reject_card': lambda p: any(isinstance(c, RejectCard)
                                                       for c in list(p.cards) + list(p.showncards))})
HarvestCard = make(Card, 'HarvestCard', u'五谷丰登', 'thb-card-harvest', u'亮出牌堆顶的牌，每名角色选择一张。',
                   category=['spellcard'], group_effect=True)
DuelCard = make(Card, 'DuelCard', u'弹幕战', 'thb-card-duel', u'与一名其他角色轮流打出弹幕。',
                target='other', category=['spellcard'])
SealingArrayCard = make(Card, 'SealingArrayCard', u'封魔阵', 'thb-card-sealarray', u'延时符卡：判定不为红桃则跳过出牌阶段。',
                        target='other', category=['spellcard', 'delayed_spellcard'],
                        meta={'tag': 'thb-tag-sealarray'})
