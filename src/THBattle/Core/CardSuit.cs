namespace THBattle.Core {
    /// <summary>
    /// Numbers shared with the Python side: suits 1-4 for card.suit, Red and Black for card.color.
    /// </summary>
    public enum CardSuit {
        NotSet = 0,
        Spade = 1,
        Heart = 2,
        Club = 3,
        Diamond = 4,
        Red = 5,
        Black = 6,
    }
}
