# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): the inputlet kinds the input handlers
# read; ActionInputlet.ui_meta judges the selection of the action stage and of passive actions.
from game.base import Obj, Inputlet
from gamepack.thb.cards import classes


def _disp(ilet, skills, cards, params, players):
    g, me = ilet.trans.game, ilet.actor
    skills, cards, players, params = list(skills), list(cards), list(players), dict(params or {})
    off = [p for p in g.players if p.dead or p is me]
    players = [p for p in players if p not in off][-1:]

    def res(ok, prompt, sel=False):
        return Obj(valid=ok, prompt=prompt, pl_selecting=sel, pl_disabled=off, pl_selected=players)

    want = ilet.card_cls and classes[ilet.card_cls]
    if skills:
        obj = skills[0]
    elif want:
        n = want.ui_meta.name
        if len(cards) == 1 and isinstance(cards[0], want):
            return res(True, u'打出%s' % cards[0].text())
        return res(False, u'请打出一张%s' % n)
    elif not cards:
        return res(False, u'请选择要使用的牌或技能')
    elif len(cards) > 1:
        return res(False, u'一次只能使用一张牌')
    else:
        obj = cards[0]
    rst = obj.ui_meta.is_action_valid(g, cards, players, params)
    return res(rst[0], rst[1], rst[2] if len(rst) > 2 else obj.target == 'other')


def _recommend(ilet):
    if ilet.card_cls:
        for c in list(ilet.actor.cards) + list(ilet.actor.showncards):
            if type(c).__name__ == ilet.card_cls:
                return c
    return None


class ActionInputlet(Inputlet):
    acting = True
    card_cls = None  # passive: the card class name asked for
    categories = ['cards', 'showncards']
    ui_meta = Obj(active_action_disp=_disp, passive_action_disp=_disp, passive_action_recommend=_recommend)


class ChooseOptionInputlet(Inputlet):
    pass


class ChooseGirlInputlet(Inputlet):
    pass


class ChooseIndividualCardInputlet(Inputlet):
    cards = ()


class ChoosePeerCardInputlet(Inputlet):
    target = None
    categories = ['cards', 'showncards', 'equips', 'fatetell']


class HopeMaskInputlet(Inputlet):
    cards = ()


class ProphetInputlet(Inputlet):
    cards = ()


class GalgameDialogInputlet(Inputlet):
    character = dialog = voice = None


class SortCharacterInputlet(Inputlet):
    mapping = None
    limit = 0


KINDS = {'action': ActionInputlet, 'passive': ActionInputlet, 'reject': ActionInputlet,
         'option': ChooseOptionInputlet, 'girl': ChooseGirlInputlet, 'card': ChooseIndividualCardInputlet,
         'peer': ChoosePeerCardInputlet, 'harvest': ChooseIndividualCardInputlet,
         'hopemask': HopeMaskInputlet, 'prophet': ProphetInputlet, 'dialog': GalgameDialogInputlet,
         'sorter': SortCharacterInputlet}
# transaction name -> inputlet kind (the example host registers one handler prefab per name)
TRANS = {'ActionStageAction': 'action', 'AskForCard': 'passive', 'AskForRejectAction': 'reject',
         'ChooseOption': 'option', 'ChooseGirl': 'girl', 'ChooseIndividualCard': 'card',
         'ChoosePeerCard': 'peer', 'HarvestChoose': 'harvest', 'HopeMask': 'hopemask',
         'Prophet': 'prophet', 'GalgameDialog': 'dialog', 'SortCharacter': 'sorter'}
