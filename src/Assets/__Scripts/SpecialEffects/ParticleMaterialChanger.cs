/*
 * Gives the particle renderer its own copy of its shared material and writes the chosen albedo
 * texture and colour into that copy, so other particle systems using the same material keep
 * theirs.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class ParticleMaterialChanger : MonoBehaviour
{
    // 変更するマテリアル、テクスチャ、カラーの設定
    [Header("変更するAlbedoのテクスチャとカラー")]
    public Texture newAlbedoTexture;

    [ColorUsage(false, true)]
    public Color newAlbedoColor = Color.white;

    [HideInInspector] public Texture prevTexture;
    [HideInInspector] public Color prevColor;
    public Material runtimeInstance;

    public void ApplyMaterialChanges()
    {
        ParticleSystemRenderer psr = GetComponent<ParticleSystemRenderer>();
        Material sharedMat = psr.sharedMaterial;
        if (sharedMat == null)
        {
            Debug.LogWarning("Material が設定されていません");
            return;
        }
        
        //Ex：単にSharedMat.SetProperty()するだけだと全く別のパーティクルにも影響してしまうため、
        //同一のmaterialを持つパーティクルだけに影響を与えるように調整する。
        //そのため、Instance（Material（SharedMat））を生成してそこに値等を代入している。
        if (runtimeInstance == null || runtimeInstance != sharedMat)
        {
            // A copy is made only when the renderer's material is not already runtimeInstance, so
            // repeated calls reuse one copy. Stripping any " (Instance)" suffix first keeps the
            // name from growing a suffix per copy.
            runtimeInstance = new Material(sharedMat);
            string originalName = sharedMat.name.Split(" (Instance)")[0];
            runtimeInstance.name = originalName + " (Instance)";
            psr.sharedMaterial = runtimeInstance; 
        }
        
        // A null texture leaves the current _MainTex as it is; the colour is always written.
        if (newAlbedoTexture != null)
        {
            runtimeInstance.SetTexture("_MainTex", newAlbedoTexture);
        }

        runtimeInstance.SetColor("_Color", newAlbedoColor);
    }
}
