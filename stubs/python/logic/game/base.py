# -*- coding: utf-8 -*-
# Stand-in for the game's Python logic (not the real thing): plain objects, input transactions,
# inputlets (set_* print what they get) and the irp that finishes an input.


class Obj(object):
    """Obj(**kw): a plain object with these attributes (e.g. a ui_meta for effect())."""

    def __init__(self, **kw):
        self.__dict__.update(kw)

    def __getitem__(self, k):  # C# obj["name"] reads an attribute
        if isinstance(k, str):
            return getattr(self, k)
        raise TypeError('%s: index by attribute name only' % type(self).__name__)


def emit(g, name, arg):
    from client.unity import warpgate
    warpgate.emit_game_event(g, name, arg)


def r(v):
    """short text of a value for the console"""
    if isinstance(v, type):
        return '<%s>' % v.__name__
    if isinstance(v, dict):
        return '{%s}' % ', '.join('%s: %s' % (r(k), r(v[k])) for k in sorted(v, key=str))
    if isinstance(v, (list, tuple)):
        return '[%s]' % ', '.join(r(i) for i in v)
    return repr(v)


def norm(v):
    """lists, tuples and .NET arrays from the C# side become plain lists"""
    if isinstance(v, (str, dict, Obj, type)) or not hasattr(v, '__iter__'):
        return v
    return [norm(i) for i in v]


class InputTransaction(Obj):
    def __init__(self, game, name, involved, **kw):
        Obj.__init__(self, game=game, name=name, involved=list(involved), pending=[],
                     auto_end=False, ended=False)
        self.__dict__.update(kw)

    def __repr__(self):
        return '<InputTransaction %s>' % self.name

    def end(self):
        if not self.ended:
            self.ended = True
            emit(self.game, 'user_input_transaction_end', self)


class Inputlet(Obj):
    def __init__(self, trans, actor, timeout=25, **kw):
        Obj.__init__(self, trans=trans, actor=actor, timeout=timeout, initiator=None,
                     result=None, done=False)
        self.__dict__.update(kw)

    def __repr__(self):
        return '<%s %r>' % (type(self).__name__, self.actor)

    def _set(self, what, v):
        self.result = norm(v)
        print('[input] %s: %s' % (what, r(self.result)))

    def set_result(self, *a):
        self._set('set_result', a[0] if len(a) == 1 else list(a))

    def set_card(self, card):
        self._set('set_card', card)

    def set_option(self, o):
        self._set('set_option', o)

    def set_choice(self, c):
        self._set('set_choice', c)

    def data(self):
        return self.result

    def finish(self, value):
        if self.done:
            return
        self.done = True
        t, g = self.trans, self.trans.game
        print('[input] finished %s: %s' % (t.name, r(value)))
        for l in (t.pending, getattr(g, 'inputs', [])):
            if self in l:
                l.remove(self)
        emit(g, 'user_input_finish', (t, self, value))
        if t.auto_end and not t.pending:
            t.end()


class Irp(Obj):
    def __init__(self, ilet):
        Obj.__init__(self, ilet=ilet, input=None)

    def complete(self):
        self.ilet.finish(self.input)
