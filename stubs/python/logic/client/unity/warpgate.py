# Stand-in for the game's Python client bridge and its lobby server (not the real thing).
# Events queue here; Warpgate.executive answers the C# commands as a lobby server would and prints
# each one. The host's `py LINE` runs in this module's namespace: `py helpers()` lists the helpers.
import gevent
from client.account import Account

_events = []
users = {}     # uid -> Account
states = {}    # uid -> 'lobby', 'inroomwait', 'ready', 'ingame', 'observing', ...
rooms = {}     # game id -> Room
refusing = set()  # uids that refuse observe requests
me = None      # my Account once authenticated
watching = None  # uid of the player I observe
_NAMES = ['alice', 'bob', 'carol', 'dave', 'erin', 'frank', 'grace', 'heidi', 'ivan', 'judy']
_next_gid = [1]
_game_helpers = []


def emit_system_event(name, arg):
    _events.append(('system_event', name, arg))


def emit_game_event(game, name, arg):
    _events.append(('game_event', game, name, arg))


def _gp():
    import gamepack
    return gamepack


def _pinfo(uid):
    return {'account': users[uid].__data__(), 'state': states[uid]}


class Room(object):
    def __init__(self, mode, name, invite_only=False):
        self.id = _next_gid[0]
        _next_gid[0] += 1
        self.mode, self.name, self.invite_only = mode, name, invite_only
        self.seats = [None] * _gp().gamemodes[mode].n_persons
        self.obs, self.banned, self.params = [], set(), {}
        self.started = self.live = False
        self.game = _gp().new_game(mode, self.id, name)
        rooms[self.id] = self

    def uids(self):
        return [u for u in self.seats if u is not None]

    def info(self):
        return {'id': self.id, 'type': self.mode, 'name': self.name,
                'started': self.started, 'nplayers': len(self.uids())}

    def players(self):
        return [_pinfo(u) for u in self.uids()]

    def sit(self, uid, st):
        self.seats[self.seats.index(None)] = uid
        states[uid] = st

    def leave(self, uid):
        if uid in self.seats:
            self.seats[self.seats.index(uid)] = None
        if uid in self.obs:
            self.obs.remove(uid)
        states[uid] = 'lobby'
        if not self.uids() and not self.obs:
            del rooms[self.id]


def room_of(uid):
    for r in rooms.values():
        if uid in r.seats or uid in r.obs:
            return r


def _my_room():
    return me and room_of(me.userid)


def current_game():
    r = _my_room()
    return r.game if r else None


def _uid(name):
    h = 0
    for c in name:
        h = (h * 131 + ord(c)) % 89989
    uid = 10000 + h
    while uid in users:
        uid += 1
    return uid


def _user(u):
    # an Account, a uid or a name (an unknown name makes a new lobby user)
    if isinstance(u, Account):
        return u
    if isinstance(u, int):
        return users[u]
    for a in users.values():
        if a.username == u:
            return a
    return add_user(u)


def _lobby_changed():
    if me and states.get(me.userid) == 'lobby':
        emit_system_event('current_games', [rooms[i].info() for i in sorted(rooms)])


def _lobby_info():
    # what a lobby server sends whenever I enter the lobby
    emit_system_event('your_account', me.__data__())
    emit_system_event('current_games', [rooms[i].info() for i in sorted(rooms)])


def _changed(r):
    if me and (me.userid in r.seats or me.userid in r.obs):
        emit_system_event('player_change', r.players())
    _lobby_changed()


def _start(r):
    for u in r.uids():
        states[u] = 'ingame'
    r.started = True
    _lobby_changed()
    if me and me.userid in r.seats + r.obs:
        _seat(r, me.userid if me.userid in r.seats else watching)


def _seat(r, my_uid):
    players = _gp().seat_players(r.game, [users[u] for u in r.uids()], my_uid)
    emit_system_event('game_started', (r.game, r.id, r.players(), players))


def _check_start(r):
    if not r.started and None not in r.seats and all(states[u] == 'ready' for u in r.seats):
        _start(r)


class Executive(object):
    server = None
    node = 'alpha'  # the server node my speaker messages come from (a key of settings.ServerNames)

    def __getattribute__(self, name):
        f = object.__getattribute__(self, name)
        if name.startswith('_') or not callable(f):
            return f

        def logged(*args):
            print('[executive] %s(%s)' % (name, ', '.join(repr(a) for a in args)))
            return f(*args)
        return logged

    def connect_server(self, host, port):
        self.server = (host, port)
        return 'success'

    def disconnect(self):
        global me
        r = _my_room()
        if r:
            r.leave(me.userid)
        me = None

    def auth(self, username, password):
        global me
        me = _user(username)
        states[me.userid] = 'lobby'
        _lobby_info()

    def get_account_data(self):
        return me.__data__() if me else None

    def get_lobbyinfo(self):
        _lobby_info()

    def _enter(self, r, st='inroomwait'):
        old = _my_room()
        if old:
            old.leave(me.userid)
        r.sit(me.userid, st)
        emit_system_event('game_joined', r.game)
        _changed(r)

    def create_game(self, mode, name, invite_only):
        self._enter(Room(mode, name, invite_only))

    def join_game(self, gid):
        r = rooms.get(gid)
        if r and me.userid in r.banned:
            emit_system_event('lobby_error', 'banned')
        elif not r or r.started or r.invite_only or None not in r.seats:
            emit_system_event('lobby_error', 'cant_join_game')
        else:
            self._enter(r)

    def quick_start_game(self):
        for i in sorted(rooms):
            r = rooms[i]
            if not (r.started or r.invite_only or me.userid in r.banned) and None in r.seats:
                return self._enter(r)
        self._enter(Room('Identity', "%s's game" % me.username))

    def exit_game(self):
        global watching
        r = _my_room()
        if not r:
            return
        ev = 'fleed' if r.started and me.userid in r.seats else 'game_left'
        r.leave(me.userid)
        watching = None
        emit_system_event(ev, r.game)
        _lobby_info()

    def get_ready(self):
        r = _my_room()
        states[me.userid] = 'ready'
        _changed(r)
        _check_start(r)

    def cancel_ready(self):
        states[me.userid] = 'inroomwait'
        _changed(_my_room())

    def change_location(self, loc):
        r = _my_room()
        if 0 <= loc < len(r.seats) and r.seats[loc] is None:
            r.seats[r.seats.index(me.userid)] = None
            r.seats[loc] = me.userid
        _changed(r)

    def set_game_param(self, k, v):
        _my_room().params[k] = v

    def chat(self, text):
        ob = states.get(me.userid) == 'observing'
        emit_system_event('ob_msg' if ob else 'chat_msg', (me.username, text))

    def speaker(self, text):
        emit_system_event('speaker_msg', (self.node, me.username, text))

    def query_gameinfo(self, gid):
        r = rooms.get(gid)
        emit_system_event('gameinfo', (gid, r.players() if r else []))

    def observe_user(self, uid):
        global watching
        r = room_of(uid)
        if not r or uid not in r.seats:
            emit_system_event('lobby_error', 'cant_join_game')
        elif uid in refusing:
            emit_system_event('observe_refused', users[uid].username)
        else:
            old = _my_room()
            if old:
                old.leave(me.userid)
            r.obs.append(me.userid)
            states[me.userid] = 'observing'
            watching = uid
            emit_system_event('game_joined', r.game)
            _changed(r)
            if r.started:
                _seat(r, uid)

    def observe_grant(self, uid, permit):
        r = _my_room()
        if permit and r and uid in users:
            observer_enter(uid)

    def invite_user(self, uid):
        r = _my_room()
        if r and states.get(uid) == 'lobby' and None in r.seats:
            r.sit(uid, 'ready')
            _changed(r)
            _check_start(r)

    def invite_grant(self, gid, permit):
        r = rooms.get(gid)
        if not permit:
            return
        if r and not r.started and None in r.seats:
            Executive.exit_game(self)  # a server takes me out of the room I'm in first (unlogged: not a client command)
            self._enter(r)
        else:
            emit_system_event('lobby_error', 'cant_join_game')

    def kick_user(self, uid):
        r = _my_room()
        if r and uid in r.seats and not r.started:
            r.leave(uid)
            r.banned.add(uid)
            _changed(r)

    def ignite(self, game):
        for r in rooms.values():
            if r.game is game:
                r.live = True


class Warpgate(object):
    executive = None

    @staticmethod
    def init():
        Warpgate.executive = Executive()
        g = globals()
        try:
            add_user()
            add_user()
            add_game('Identity', 'Newcomers welcome', 2)
            add_game('Duel', 'Duel of the day', 2, started=True)
            m = __import__('gamepack.driver', fromlist=['*'])
        except ImportError as e:
            print('[warpgate] game side missing: %s' % e)
            return
        for n in getattr(m, '__all__', [n for n in dir(m) if not n.startswith('_')]):
            if n not in g:
                g[n] = getattr(m, n)
                _game_helpers.append(n)

    @staticmethod
    def get_events():
        l = _events[:]
        del _events[:]
        return l

    @staticmethod
    def start_backdoor():
        print('[warpgate] start_backdoor (nothing to open: drive with `py LINE`)')

    @staticmethod
    def stop_backdoor():
        print('[warpgate] stop_backdoor')

    @staticmethod
    def shutdown():
        print('[warpgate] shutdown')


# ---- driver helpers: the first docstring line is what helpers() prints ----

def helpers():
    """helpers(): list the driver helpers with their one-line docs."""
    for n in _HELPERS + _game_helpers:
        f = globals()[n]
        doc = (getattr(f, '__doc__', None) or '').strip().split('\n')[0]
        if callable(f):
            print(doc if doc.startswith(n + '(') else '%s: %s' % (n, doc))


def show():
    """show(): print me, the lobby users and the rooms with their seats."""
    print('me: %r (%s)' % (me, me and states.get(me.userid)))
    for u in sorted(users):
        print('user %d %s: %s' % (u, users[u].username, states.get(u)))
    for i in sorted(rooms):
        r = rooms[i]
        print('room %d %s %r started=%s live=%s seats=%r obs=%r' % (
            i, r.mode, r.name, r.started, r.live, r.seats, r.obs))


def add_user(name=None):
    """add_user(name=None): another lobby user (named from a list when no name); returns the Account."""
    taken = [a.username for a in users.values()]
    if name is None:
        name = ([n for n in _NAMES if n not in taken] or ['user%d' % len(users)])[0]
    a = Account(_uid(name), name)
    users[a.userid] = a
    states[a.userid] = 'lobby'
    return a


def add_game(mode, name, nplayers=1, started=False, invite_only=False):
    """add_game(mode, name, nplayers=1, started=False, invite_only=False): a game hosted by new users (all ready); returns its id."""
    r = Room(mode, name, invite_only)
    for i in range(nplayers):
        r.sit(add_user().userid, 'ready')
    if started:
        _start(r)
    else:
        _lobby_changed()
    return r.id


def fill_room():
    """fill_room(): lobby users (new ones if needed) take the free seats of my room, all ready."""
    r = _my_room()
    while None in r.seats:
        free = [u for u in users if states[u] == 'lobby' and u != me.userid]
        r.sit(free[0] if free else add_user().userid, 'ready')
    _changed(r)
    _check_start(r)


def start_game():
    """start_game(): fill my room if needed and start it even if not everyone is ready (game_started)."""
    r = _my_room()
    while None in r.seats:
        r.sit(add_user().userid, 'ready')
    _start(r)


def set_state(user, state):
    """set_state(user, state): set a user's state ('ready', 'inroomwait', 'dropped' ...); player_change if in my room."""
    a = _user(user)
    states[a.userid] = state
    r = room_of(a.userid)
    if r:
        _changed(r)


def kick_me():
    """kick_me(): the host kicks me out of my room (game_left; joining it again gives lobby_error 'banned')."""
    r = _my_room()
    r.banned.add(me.userid)
    r.leave(me.userid)
    emit_system_event('game_left', r.game)
    _lobby_info()


def system(name, arg=None):
    """system(name, arg=None): emit any system event."""
    emit_system_event(name, arg)


def chat_from(user, text, ob=False):
    """chat_from(user, text, ob=False): chat_msg (username, text), or ob_msg when ob (an observer talks)."""
    emit_system_event('ob_msg' if ob else 'chat_msg', (_user(user).username, text))


def speaker_from(node, user, text):
    """speaker_from(node, user, text): speaker_msg (node, username, text); node is a settings.ServerNames key or anything."""
    emit_system_event('speaker_msg', (node, _user(user).username, text))


def system_msg(text):
    """system_msg(text): system_msg (None, text)."""
    emit_system_event('system_msg', (None, text))


def observer_enter(user):
    """observer_enter(user): the user starts observing me (joins my room as observer): observer_enter (uid, name, my name)."""
    a, r = _user(user), _my_room()
    r.obs.append(a.userid)
    states[a.userid] = 'observing'
    emit_system_event('observer_enter', (a.userid, a.username, me.username))


def observer_leave(user):
    """observer_leave(user): the observer leaves my room: observer_leave (uid, name, my name)."""
    a, r = _user(user), _my_room()
    if a.userid in r.obs:
        r.obs.remove(a.userid)
    states[a.userid] = 'lobby'
    emit_system_event('observer_leave', (a.userid, a.username, me.username))


def request_observe(user):
    """request_observe(user): the user asks to observe me: observe_request (uid, name); OK grants via observe_grant."""
    a = _user(user)
    emit_system_event('observe_request', (a.userid, a.username))


def refuse_observe(user, refuse=True):
    """refuse_observe(user, refuse=True): from now on the user refuses (or accepts) my observe requests."""
    uid = _user(user).userid
    if refuse:
        refusing.add(uid)
    else:
        refusing.discard(uid)


def invite_me(user, mode='Identity'):
    """invite_me(user, mode='Identity'): the user invites me to their room (made if needed): invite_request (uid, name, gid, mode)."""
    a = _user(user)
    r = room_of(a.userid)
    if not r:
        r = Room(mode, "%s's game" % a.username, True)
        r.sit(a.userid, 'ready')
        _lobby_changed()
    emit_system_event('invite_request', (a.userid, a.username, r.id, r.mode))


def lobby_error(text):
    """lobby_error(text): lobby_error with a key ('cant_join_game', 'banned', 'maoyu_limitation') or any text."""
    emit_system_event('lobby_error', text)


def drop():
    """drop(): the server connection drops: server_dropped."""
    emit_system_event('server_dropped', None)


def crash():
    """crash(): game_crashed for the current game; the server takes me out of it, back to the lobby."""
    global watching
    r = _my_room()
    emit_system_event('game_crashed', r.game)
    r.leave(me.userid)
    watching = None
    _lobby_info()


def finish_game(winners=()):
    """finish_game(winners=()): set game.winners (seat indexes, usernames or player objects) and emit client_game_finished."""
    g = current_game()
    ps = list(g.players)
    res = []
    for w in winners:
        if isinstance(w, int):
            w = ps[w]
        elif isinstance(w, str):
            w = [p for p in ps if p.account.username == w][0]
        res.append(w)
    g.winners = res
    emit_system_event('client_game_finished', g)


def end_game():
    """end_game(): end_game for the current game; the room waits again with a fresh game (player_change)."""
    r = _my_room()
    g = r.game
    r.started = r.live = False
    for u in r.uids():
        states[u] = 'ready'
    states[me.userid] = 'observing' if me.userid in r.obs else 'inroomwait'
    r.game = _gp().new_game(r.mode, r.id, r.name)
    emit_system_event('end_game', g)
    _changed(r)


_HELPERS = ['helpers', 'show', 'add_user', 'add_game', 'fill_room', 'start_game', 'set_state',
            'kick_me', 'system', 'chat_from', 'speaker_from', 'system_msg', 'observer_enter',
            'observer_leave', 'request_observe', 'refuse_observe', 'invite_me', 'lobby_error',
            'drop', 'crash', 'finish_game', 'end_game']
