/*
 * Shows a car's nickname, optional avatar and body color; the color goes into the one material
 * slot given by indexMaterial, while other slots keep their shared materials.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfo : MonoBehaviour
{
    public Image avatar;
    public Text nickName;
    public MeshRenderer bodyColor;

    public int indexMaterial;

    public void SetData(string _nickName, Sprite _sprite, string hexColor)
    {
        SetColor(hexColor);
        nickName.text = _nickName;
        if (_sprite != null)
        {
            avatar.sprite = _sprite;
        }
    }

    void SetColor(string _color)
    {
        Material[] mats = bodyColor.sharedMaterials;
        mats[indexMaterial] = bodyColor.materials[indexMaterial];
        mats[indexMaterial].color = cs_main.hexToColor(_color);
        bodyColor.materials = mats;
    }
}
