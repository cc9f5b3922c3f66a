# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): the character whose skill morphs two
# hand cards into another card (the MorphingCardSelection params UI).
from gamepack.thb.cards import Card, classes as card_classes, order
from gamepack.thb.characters import char, skill

_morphs = []


def list_morph_cards(cards):
    """one virtual card per basic and spell card class (made once, so sync ids stay stable)"""
    if not _morphs:
        _morphs.extend(c() for c in order
                       if issubclass(c, Card) and set(c.category) & {'basic', 'spellcard'})
    return list(_morphs)


def morphing_valid(g, cl, tl, params=None):
    name = (params or {}).get('mamizou_morphing')
    if len(cl) != 2:
        return (False, u'变化：请选择两张手牌')
    if not name:
        return (False, u'变化：请选择要变化成的牌')
    to = card_classes[name]
    rst = to.ui_meta.is_action_valid(g, cl, tl, params)
    return (rst[0], u'变化为%s：%s' % (to.ui_meta.name, rst[1]), to.target == 'other')


Morphing = skill('Morphing', u'变化', u'将两张手牌当作任意一张基本牌或符卡使用。',
                 list_morph_cards=staticmethod(list_morph_cards), cards_needed=2,
                 meta={'params_ui': 'MorphingCardSelection', 'is_action_valid': morphing_valid})
Mamizou = char('Mamizou', u'二岩猯藏', u'变化：将两张手牌当作任意一张基本牌或符卡使用。', [Morphing])
