/*
 * Lets several effects change one material at the same time without losing its original look.
 * BaseEffectMaterial keeps the material, its starting color and texture, and a snapshot copy; its
 * color, texture and material properties each hand out a new handle registered with it. Setting a
 * value through a handle makes the owner recompute from all live handles. Stop unregisters the
 * handle and recomputes, and after that further sets on that handle are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectTexture
{
	BaseEffectMaterial owner;
	Texture texture;

	public EffectTexture(BaseEffectMaterial owner, Texture texture)
	{
		this.owner = owner;
		this.texture = texture;
	}

	public void SetTexture(Texture texture)
	{
		if (owner != null)
		{
			this.texture = texture;
			owner.UpdateTexture();
		}
	}

	public Texture Texture { get { return texture; } }

	/// <summary>
	/// Call once per handle; owner is cleared here, so later SetTexture calls do nothing.
	/// </summary>
	public void Stop()
	{
		owner.EndTexture(this);
		owner = null;
	}
}

public class EffectColor
{
	BaseEffectMaterial owner;
	Color color;
	
	public EffectColor(BaseEffectMaterial owner, Color color)
	{
		this.owner = owner;
		this.color = color;
	}
	
	public void SetColor(Color color)
	{
		if (owner != null)
		{
			this.color = color;
			owner.UpdateColor();
		}
	}
	
	public Color Color { get { return color; } }
	
	public void Stop()
	{
		owner.EndColor(this);
		owner = null;
	}
}

public class EffectMaterial
{
	BaseEffectMaterial owner;
	Material material;

	public EffectMaterial(BaseEffectMaterial owner, Material material)
	{
		this.owner = owner;
		this.material = material;
	}

	public void SetMaterial(Material material)
	{
		if (owner != null)
		{
			this.material = material;
			owner.UpdateMaterial();
		}
	}

	public Material Material { get { return material; } }

	public void Stop()
	{
		owner.EndMaterial(this);
		owner = null;
	}
}

public class BaseEffectMaterial
{
	Material baseMaterial;
	Material saveMaterial;
	Color baseColor;
	Texture baseTexture;

	List<EffectTexture> textures = new List<EffectTexture>();
	List<EffectColor> colors = new List<EffectColor>();
	List<EffectMaterial> materials = new List<EffectMaterial>();

	public Material BaseMaterial
	{
		get { return baseMaterial; }
		set
		{
			// The previous material is destroyed only when its instance ID is negative, while the
			// snapshot copy is always replaced. value must be non-null because its color and
			// texture are read at once.
			if (baseMaterial != null && baseMaterial.GetInstanceID() < 0)
			{
				Object.Destroy(baseMaterial);
			}
			
			if (saveMaterial != null)
			{
				Object.Destroy(saveMaterial);
			}
			
			baseMaterial = value;
			baseColor = baseMaterial.color;
			baseTexture = baseMaterial.mainTexture;

			if (saveMaterial != null)
			{
				Object.Destroy(saveMaterial);
			}
			
			// Snapshot of the material as assigned. Material handles start from it, and
			// UpdateMaterial restores it when no handle is left.
			saveMaterial = new Material(baseMaterial);
		}
	}

	public void Destroy()
	{
		if (baseMaterial.GetInstanceID() < 0)
		{
			Object.Destroy(baseMaterial);
		}
		Object.Destroy(saveMaterial);
	}

	public void UpdateTexture()
	{
		if (baseMaterial != null)
		{
			// Texture handles act as a stack: the most recently added live handle wins, otherwise
			// the base texture is used.
			if (textures.Count > 0)
			{
				baseMaterial.mainTexture = textures[textures.Count - 1].Texture;
			}
			else
			{
				baseMaterial.mainTexture = baseTexture;
			}
		}
	}

	public void UpdateColor()
	{
		if (baseMaterial != null)
		{
			// Colors add up: each live handle's RGB is added to the base color and alpha is kept.
			// With base (0.5, 0.5, 0.5) and one handle set to (0.2, 0, 0) the result is (0.7, 0.5,
			// 0.5); a handle that has not been set yet still holds the base color and adds that.
			Color newColor = baseColor;

			foreach (EffectColor color in colors)
			{
				Color c = color.Color;
				newColor.r += c.r;
				newColor.g += c.g;
				newColor.b += c.b;
			}

			baseMaterial.color = newColor;
		}
	}

	public void UpdateMaterial()
	{
		if (baseMaterial != null)
		{
			if (materials.Count > 0)
			{
				baseMaterial.CopyPropertiesFromMaterial(materials[materials.Count - 1].Material);
			}
			else
			{
				baseMaterial.CopyPropertiesFromMaterial(saveMaterial);
			}
			// Copying properties also overwrites the color, so the additive color handles are
			// applied again.
			UpdateColor();
		}
	}

	public Material mainMaterial { get { return saveMaterial; } }
	public Color mainColor { get { return baseColor; } }
	public Texture mainTexture { get { return baseTexture; } }

	public EffectColor color
	{
		get
		{
			EffectColor color = new EffectColor(this, baseColor);
			colors.Add(color);
			return color;
		}
	}
	
	public void EndColor(EffectColor color)
	{
		colors.Remove(color);
		UpdateColor();
	}
	
	public EffectTexture texture
	{
		get
		{
			EffectTexture texture = new EffectTexture(this, baseTexture);
			textures.Add(texture);
			return texture;
		}
	}
	
	public void EndTexture(EffectTexture texture)
	{
		textures.Remove(texture);
		UpdateTexture();
	}
	
	public EffectMaterial material
	{
		get
		{
			EffectMaterial material = new EffectMaterial(this, saveMaterial);
			materials.Add(material);
			return material;
		}
	}
	
	public void EndMaterial(EffectMaterial material)
	{
		materials.Remove(material);
		UpdateMaterial();
	}
}
