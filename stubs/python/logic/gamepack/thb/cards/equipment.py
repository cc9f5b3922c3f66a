# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): equipment cards and their skills.
from gamepack.thb.cards import Card, Skill, make

EQUIP = dict(skill_category=['equip', 'passive'], meta={'no_display': True})


class WeaponSkill(Skill):
    range = 1


class RedUFOSkill(Skill):
    increment = 1


class GreenUFOSkill(Skill):
    increment = 1


def equip(clsname, name, cat, desc, skill_base=Skill, **skill_attrs):
    attrs = dict(EQUIP, **skill_attrs)
    sk = make(skill_base, clsname.replace('Card', 'Skill'), name, '', desc, **attrs)
    return make(Card, clsname, name, 'thb-card-' + clsname[:-4].lower(), desc, target='self',
                category=['equipment'], equipment_category=cat, equipment_skill=sk)


HakkeroCard = equip('HakkeroCard', u'八卦炉', 'weapon', u'武器，攻击范围4。', WeaponSkill, range=4)
RoukankenCard = equip('RoukankenCard', u'楼观剑', 'weapon', u'武器，攻击范围3。', WeaponSkill, range=3)
UFOCard = equip('UFOCard', u'红色UFO', 'redufo', u'你与其他角色的距离-1。', RedUFOSkill)
GreenUFOCard = equip('GreenUFOCard', u'绿色UFO', 'greenufo', u'其他角色与你的距离+1。', GreenUFOSkill)
MaidenCostumeCard = equip('MaidenCostumeCard', u'巫女服', 'shield', u'防具：判定为红色时抵消弹幕。')
YinYangOrbCard = equip('YinYangOrbCard', u'阴阳玉', 'accessories', u'饰品：改判时可以使用。')
