/*
 * Swaps a renderer's main texture for a language-specific one when play starts. It loads a
 * resource named after the current language and the serialized base texture, and falls back to the
 * base texture when no such resource exists. The result goes into a per-instance material that is
 * cached in newMaterial and destroyed along with the component. Although it runs in edit mode, it
 * does nothing there.
 */
using MagickaServerUtil.Data;
using UnityEngine;

/// <summary>
/// Attach this component to any renderer and it will try to load in a replacement texture based
/// on current language.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("iMagicka/Language replacement")]
public class LanguageReplacement : MonoBehaviour 
{
    // Base texture, if found a replacement one will be loaded intead.
    [HideInInspector]
    [SerializeField]
    private Texture2D _baseTex = null;


    private Material newMaterial;


    private static Object GetReplacement(Language lang, Texture2D baseTex)
    {
        // For example, French with a base texture named sign looks up the resource French_sign.
        string name = lang.ToString() + "_" + baseTex.name;
        Object replacement = Resources.Load(name);
        if (replacement == null)
            replacement = baseTex;

        return replacement;
    }

    private Material GetMaterial(bool shared)
    {
        Renderer renderer = GetComponentInChildren<Renderer>();
        if (renderer != null)
        {
            if (shared)
            {
                return renderer.sharedMaterial;
            }
            else
            {
                // Caching means later calls get the same material instance, which OnDestroy then
                // destroys.
                if (newMaterial == null)
                    newMaterial = renderer.material;

                return newMaterial;
            }
        }

        return null;
    }

    private void Awake()
    {
        if (Application.isPlaying)
        {
            Object replacement = GetReplacement(Services.GameSettings.Language, _baseTex);
            // The loaded resource may be any asset type, so only textures are applied.
            if (replacement != null && replacement is Texture2D)
            {
                Material mat = GetMaterial(false);
                if (mat != null)
                {
                    Texture2D tex = (Texture2D)replacement;
                    Texture oldTex = mat.mainTexture;
                    if (oldTex != tex)
                    {
                        mat.mainTexture = tex;
                        Resources.UnloadAsset(oldTex);
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (newMaterial != null)
        {
            Destroy(newMaterial);
        }
    }
}
