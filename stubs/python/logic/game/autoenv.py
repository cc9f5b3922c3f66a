# Stand-in for the game's Python logic (not the real thing): Game.getgame() gives the game I am in.


class Game(object):
    @staticmethod
    def getgame():
        from client.unity import warpgate
        return warpgate.current_game()
