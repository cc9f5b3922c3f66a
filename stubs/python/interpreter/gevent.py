# Stand-in for the gevent library (not the real thing): no greenlets, only a queue of pending calls.
# Time is simulated: it is the sum of every sleep() argument; sleep runs the calls whose time has come.
now = 0.0
_pending = []  # [due, seq, fn, args]
_seq = [0]


def spawn_later(seconds, fn, *args):
    _seq[0] += 1
    _pending.append([now + seconds, _seq[0], fn, args])


def sleep(seconds=0):
    global now
    now += seconds
    while True:
        due = [p for p in _pending if p[0] <= now]
        if not due:
            return
        p = min(due)
        _pending.remove(p)
        p[2](*p[3])
