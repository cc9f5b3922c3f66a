# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): characters (a character object is the
# player: account, life, card lists, skills, identity, tags) and their skills.
from game.base import Obj
from gamepack.thb.cards import CardList, Skill, make
from gamepack.thb.cards.equipment import GreenUFOSkill, RedUFOSkill, WeaponSkill

classes = {}  # class name -> character class
CHARACTERS = []  # in the order seat_players hands them out
PASSIVE = ['character', 'passive']


class Character(Obj):
    maxlife = 4
    skills = []
    ui_meta = Obj(char_name='?', port_image='', figure_image='', description='')

    def __init__(self, account):
        c = type(self)
        Obj.__init__(self, account=account, life=c.maxlife, maxlife=c.maxlife, dead=False,
                     skills=list(c.skills), tags={}, identity=None)
        for t in ('cards', 'showncards', 'equips', 'fatetell', 'special'):
            setattr(self, t, CardList(self, t))
        self.showncardlists = [self.showncards, self.fatetell, self.special]

    def has_skill(self, s):
        return s in self.skills

    def __repr__(self):
        return '<%s %s>' % (type(self).__name__, getattr(self.account, 'username', '?'))


class CharChoice(Obj):
    def __init__(self, char_cls):
        Obj.__init__(self, char_cls=char_cls, akari=False)

    def __repr__(self):
        return '<CharChoice %s>' % self.char_cls.__name__


def char(clsname, name, desc, skills, maxlife=4, figure=''):
    cls = type(clsname, (Character,), dict(maxlife=maxlife, skills=skills, ui_meta=Obj(
        char_name=name, port_image='thb-portrait-' + clsname.lower(), figure_image=figure,
        description=u'|B%s|r 体力：%d\n%s' % (name, maxlife, desc))))
    classes[clsname] = cls
    CHARACTERS.append(cls)
    return cls


def skill(clsname, name, desc, base=Skill, passive=False, **attrs):
    if passive:
        attrs['skill_category'] = PASSIVE
    return make(base, clsname, name, '', desc, **attrs)


Reimu = char('Reimu', u'博丽灵梦', u'梦想封印：弃一张牌，对一名其他角色造成1点伤害。\n飞行：其他角色与你的距离+1。', [
    skill('Dream', u'梦想封印', u'弃一张牌，对一名其他角色造成1点伤害。', target='other', cards_needed=1),
    skill('Flight', u'飞行', u'其他角色与你的距离+1。', GreenUFOSkill, True)], figure='thb-figure-reimu')
Marisa = char('Marisa', u'雾雨魔理沙', u'借走：获得一名其他角色的一张牌。\n高速：你与其他角色的距离-1。', [
    skill('Borrow', u'借走', u'获得一名其他角色的一张牌。', target='other'),
    skill('Velocity', u'高速', u'你与其他角色的距离-1，装备两件以上时再-1。', RedUFOSkill, True,
          increment=lambda ch: 1 + (len(ch.equips) >= 2))])
Sakuya = char('Sakuya', u'十六夜咲夜', u'月时计：回合开始时执行一个额外的出牌阶段。', [
    skill('LunaClock', u'月时计', u'回合开始时执行一个额外的出牌阶段。', passive=True)], figure='thb-figure-sakuya')
Youmu = char('Youmu', u'魂魄妖梦', u'二刀流：你的攻击范围为2。', [
    skill('Nitoryuu', u'二刀流', u'你的攻击范围为2。', WeaponSkill, True, range=2)])
Sanae = char('Sanae', u'东风谷早苗', u'奇迹：摸一张牌。', [
    skill('Miracle', u'奇迹', u'摸一张牌。', target='self')], maxlife=3)
Kokoro = char('Kokoro', u'秦心', u'希望之面：观看牌堆顶的牌，获得其中同一花色的牌。', [
    skill('HopeMaskSkill', u'希望之面', u'观看牌堆顶的牌，获得其中同一花色的牌。', passive=True)])
Ran = char('Ran', u'八云蓝', u'神算：观看牌堆顶的牌，以任意顺序放回顶部或底部。', [
    skill('ProphetSkill', u'神算', u'观看牌堆顶的牌，以任意顺序放回。', passive=True)])

from gamepack.thb.characters.mamizou import Mamizou  # noqa: E402 (registers itself)
