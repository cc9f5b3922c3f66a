# Stand-in for the game's Python logic (not the real thing): the game modes and the calls the lobby
# stand-in makes to create a game and seat its players. Drive it with gamepack.driver.
from gamepack.thb.modes import Identity, Faith, Duel


class _Modes(dict):  # keeps the mode order (IronPython dicts do not)
    def __iter__(self):
        return iter(['Identity', 'Faith', 'Duel'])

    def keys(self):
        return list(self)

    def values(self):
        return [self[k] for k in self]

    def items(self):
        return [(k, self[k]) for k in self]


gamemodes = _Modes(Identity=Identity, Faith=Faith, Duel=Duel)


def new_game(mode_name, gameid, name):
    return gamemodes[mode_name](gameid, name)


def seat_players(game, accounts, my_uid):
    """players in seat order, a character each (per the mode), identities set; game.me is mine"""
    game.seat(accounts)
    game.me = ([p for p in game.players if p.account.userid == my_uid] or [None])[0]
    return list(game.players)
