using UnityEngine;

/// <summary>
/// A damage number made of digit quads (one material per digit), or a special glyph.
/// </summary>
public class FloatingNumbers : MonoBehaviour
{
    [SerializeField]
    Renderer[] _digits;

    [SerializeField]
    Material[] _digitMaterials;

    [SerializeField]
    Renderer _special;

    [SerializeField]
    float _digitWidth = 0.2f;

    /// <summary>
    /// Shows the number in the color and returns the offset that centres it.
    /// </summary>
    public Vector3 StartNumbers(int number, Color color)
    {
        string text = Mathf.Abs(number).ToString();
        int count = Mathf.Min(text.Length, _digits.Length);

        for (int i = 0; i < _digits.Length; i++)
        {
            Renderer digit = _digits[i];
            bool show = i < count;
            NGUITools.SetActive(digit.gameObject, show);
            if (show)
            {
                digit.sharedMaterial = _digitMaterials[text[i] - '0'];
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                digit.GetPropertyBlock(block);
                block.SetColor("_Color", color);
                digit.SetPropertyBlock(block);
                digit.transform.localPosition = new Vector3(i * _digitWidth, 0f, 0f);
            }
        }

        if (_special != null)
        {
            NGUITools.SetActive(_special.gameObject, false);
        }

        return new Vector3(-(count - 1) * _digitWidth * 0.5f, 0f, 0f);
    }

    /// <summary>
    /// Shows the special glyph in the color and returns the offset that centres it.
    /// </summary>
    public Vector3 StartSpecial(Color color)
    {
        foreach (Renderer digit in _digits)
        {
            NGUITools.SetActive(digit.gameObject, false);
        }

        if (_special != null)
        {
            NGUITools.SetActive(_special.gameObject, true);
            _special.material.color = color;
            _special.transform.localPosition = Vector3.zero;
        }

        return Vector3.zero;
    }
}
