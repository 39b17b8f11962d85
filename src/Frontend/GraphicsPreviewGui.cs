/*
 * Shows one animated enemy model as a preview under this object, and replaces it when a different
 * prefab or material is requested. SetGraphics returns early if both match what is already shown.
 * Otherwise it tears down the previous instance and unloads its assets, except those a level scene
 * reports as still spawned. It then instantiates the new prefab, scales it, loops its preview
 * animation, and records its mesh, material, prefab and enemy id so the next swap knows what to
 * free. Visible toggles the whole preview object.
 */
using System;
using UnityEngine;

public class GraphicsPreviewGui : MonoBehaviour
{

    public bool Visible {
        get { return gameObject.active; }
        set { NGUITools.SetActive(gameObject, value); }
    }

    private Material activeMaterial;
    private Mesh activeMesh;

    private Animation animationPrefab;
    private Animation currentAnimation;

    private ItemIdEnemy currentEnemyId;

    [SerializeField]
    private Animation _wizardAnimation;

    public void SetGraphics(Animation prefab, Material materialOverride, ItemIdEnemy enemyId)
    {
		// Only prefab and material are compared, so a call with a different enemyId but the same
		// prefab and material leaves currentEnemyId unchanged.
		if (animationPrefab == prefab && materialOverride == activeMaterial) {
			return;
		}

        if (currentAnimation != null) {
            bool destroyAsset = true;
            bool destroyAnimationsAndMesh = true;
            // Outside a level scene both flags stay true, so clips, mesh, texture and material of
            // the old preview are all unloaded.
            if (Services.CurrentScene != null && Services.CurrentScene.IsLevelScene) {
                destroyAsset = !Services.LevelManager.LevelData.HasSpawnedEnemy(currentEnemyId);
                destroyAnimationsAndMesh = !Services.LevelManager.LevelData.HasSpawnedEnemyMesh(activeMesh);
            }
            if (destroyAsset) {
				// Clips and mesh are kept when the previous prefab is the serialized wizard
				// animation or the level reports the mesh as spawned; the texture and material are
				// still unloaded.
				if (_wizardAnimation != animationPrefab && destroyAnimationsAndMesh)
				{
	                foreach (AnimationState state in currentAnimation) {
	                    Resources.UnloadAsset(currentAnimation.GetClip(state.name));
	                }
	                Resources.UnloadAsset(activeMesh);
				}
				else
				{
					Debug.Log("Skipping unloading of mesh and animation for enemy " + currentEnemyId.name, currentEnemyId);
				}
                Resources.UnloadAsset(activeMaterial.mainTexture);
                Resources.UnloadAsset(activeMaterial);
            } else {
                Debug.Log("Skipping unload of asset for enemy " + currentEnemyId.name, currentEnemyId);
            }
            GameObject.Destroy(currentAnimation.gameObject);
        }
		
        currentAnimation = UnityEngine.Object.Instantiate(prefab, transform.position, Quaternion.identity) as Animation;
        currentAnimation.transform.parent = transform;
        // The z scale is fixed at 0.1 whatever PreviewScale is, flattening the model along the
        // view axis.
        currentAnimation.transform.localScale = new Vector3(enemyId.PreviewScale, enemyId.PreviewScale, 0.1f);
        if (!string.IsNullOrEmpty(enemyId.AnimationName)) {
            currentAnimation.Play(enemyId.AnimationName);
            currentAnimation[enemyId.AnimationName].wrapMode = WrapMode.Loop;
        } else {
            Debug.LogWarning("No animation set for " + prefab.name + ".", prefab);
        }

        Utility.SetLayer(currentAnimation.gameObject, (UnityLayer)gameObject.layer);
        SkinnedMeshRenderer skinnedMesh = currentAnimation.GetComponentInChildren<SkinnedMeshRenderer>();
        if (materialOverride != skinnedMesh.sharedMaterial) {
            skinnedMesh.sharedMaterial = materialOverride;
		}

        // These records are exactly what the next SetGraphics call unloads, so they must describe
        // the instance just created.
        activeMesh = skinnedMesh.sharedMesh;
        activeMaterial = skinnedMesh.sharedMaterial;
        animationPrefab = prefab;
        currentEnemyId = enemyId;
    }
}
