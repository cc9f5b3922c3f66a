namespace THBattle.Core {
    /// <summary>
    /// Numbers shared with the Python side: suits 1-4 for card.suit, 5 (red) or 6 (black) for card.color.
    /// </summary>
    public enum CardSuit {
        Spade = 1,
        Heart = 2,
        Club = 3,
        Diamond = 4,
        Red = 5,
    }
}
