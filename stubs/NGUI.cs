// Stand-in for NGUI (Tasharen's UI kit), not its code: the three widgets the cross-promotion panel holds.
using UnityEngine;

public class UISprite : MonoBehaviour { }

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}

public class UIButton : MonoBehaviour { }
