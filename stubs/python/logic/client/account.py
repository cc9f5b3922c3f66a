# Stand-in for the game's Python logic (not the real thing): a forum account as the lobby server sends it.


class Account(object):
    def __init__(self, userid, username, title='', avatar=None):
        self.userid = userid
        self.username = username
        self.title = title
        self.avatar = avatar or 'http://avatar.example/avatars/%d.png' % userid

    def __data__(self):
        return ['forum', self.userid, self.username, {
            'title': self.title, 'credits': 0, 'games': 0,
            'avatar': self.avatar, 'drops': 0, 'badges': [],
        }]

    def __getitem__(self, k):  # the C# reads me["account"]["userid"]
        return getattr(self, k)

    def __repr__(self):
        return 'Account(%r, %r)' % (self.userid, self.username)
