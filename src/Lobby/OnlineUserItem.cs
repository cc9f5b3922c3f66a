/*
 * Row for one online user that sets the id, name and background color and anchors its widget to
 * the parent's full width. The one-argument Set changes only the color.
 */
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class OnlineUserItem : MonoBehaviour
    {
        public UISprite Background;
        public UILabel Label;

        public int UserId { get; set; }

        public void Set(Transform parent, int userId, string userName, Color color)
        {
            UserId = userId;
            Label.text = userName;
            Background.color = color;
            var widget = GetComponent<UIWidget>();
            // Left and right anchors at the parent's edges 0 and 1 make the row stretch with the
            // parent; vertical anchors are left unchanged.
            widget.leftAnchor.Set(parent, 0, 0);
            widget.rightAnchor.Set(parent, 1, 0);
        }
        public void Set(Color color)
        {
            Background.color = color;
        }
    }
}
