// Stand-ins for two of NGUI's widgets: a label's text, and a 2D sprite with its fill.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UI2DSprite : MonoBehaviour
{
    public Sprite sprite2D;
    public float fillAmount = 1;
}
