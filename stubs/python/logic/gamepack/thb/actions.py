# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): actions with the ui_meta the C# reads
# (effect strings, sounds, rays, the fatetell prompt); apply() changes the model.
from game.base import Obj
from gamepack.thb.cards import cname as N


class Action(Obj):
    ui_meta = Obj()

    def __init__(self, source=None, target=None, **kw):
        Obj.__init__(self, source=source, target=target, succeeded=True)
        self.__dict__.update(kw)

    def __repr__(self):
        return '<%s %r -> %r>' % (type(self).__name__, self.source, self.target)

    def apply(self, g):
        pass


class Damage(Action):
    amount = 1
    ui_meta = Obj(effect_string=lambda a: u'%s受到了|cff0000ff%d|r点伤害。' % (N(a.target), a.amount),
                  sound_effect=lambda a: 'thb-cv-damage', play_sound_at_target=True)

    def apply(self, g):
        self.target.life -= self.amount


class Heal(Action):
    amount = 1
    ui_meta = Obj(effect_string_apply=lambda a: u'%s回复了%d点体力。' % (N(a.target), a.amount))

    def apply(self, g):
        self.target.life = min(self.target.maxlife, self.target.life + self.amount)


class Death(Action):
    ui_meta = Obj(effect_string=lambda a: u'%s|cff0000ffMISS|r了。' % N(a.target))

    def apply(self, g):
        self.target.dead = True


class PlayerTurn(Action):
    ui_meta = Obj(effect_string_before=lambda a: u'%s的回合开始了。' % N(a.target))

    def apply(self, g):
        g.current_turn = self.target


class DrawCards(Action):
    amount = 1
    ui_meta = Obj(effect_string=lambda a: u'%s摸了%d张牌。' % (N(a.target), a.amount))


class DropCards(Action):
    cards = ()
    ui_meta = Obj(effect_string=lambda a: u'%s弃掉了%s。' % (N(a.target), u'、'.join(c.text() for c in a.cards)))


class LaunchCard(Action):
    card = None
    ui_meta = Obj(
        effect_string_before=lambda a: u'%s对%s使用了%s。' % (N(a.source), N(a.target), a.card.text())
        if a.target is not a.source else u'%s使用了%s。' % (N(a.source), a.card.text()),
        sound_effect=lambda a: a.card.sound,
        ray=lambda a: [(a.source, a.target)] if a.target is not None else [])


class WearEquipment(Action):
    card = None
    ui_meta = Obj(effect_string=lambda a: u'%s装备了%s。' % (N(a.target), a.card.text()))


class RevealIdentity(Action):
    to = None  # players who see it (None: everyone)
    ui_meta = Obj(effect_string=lambda a: u'%s的身份是：|cff0000ff%s|r。' % (N(a.target), a.target.identity.display))

    def apply(self, g):
        if self.to is None:
            self.target.identity.revealed = True


def _ft_prompt(a):
    return u'%s进行了一次判定，判定结果为%s（%s）。' % (N(a.target), a.card.text(), u'成功' if a.succeeded else u'失败')


class Fatetell(Action):
    card = None
    ui_meta = Obj(fatetell_prompt_string=_ft_prompt)


class Pindian(Action):
    source_card = target_card = None
    ui_meta = Obj(effect_string=lambda a: u'%s与%s拼点，%s赢了。' % (
        N(a.source), N(a.target), N(a.source if a.succeeded else a.target)))


class ForEach(Action):
    cur = None  # the action being done for the current target

    @staticmethod
    def get_actual_action(act):
        return act.cur if isinstance(act, ForEach) else act


class AskForReject(Action):
    target_act = None  # the action one may reject


class Tag(Action):
    pass
