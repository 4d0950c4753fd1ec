/*
 * Draws one tree mesh at the pose of each child with GPU instancing and two materials: the bark
 * material as assigned, and a runtime copy of the foliage material tinted with _foliageColor.
 * Because it also runs in edit mode, OnEnable creates the copy and captures child poses, OnDisable
 * destroys the copy, and OnValidate re-tints the copy whenever the colour changes in the
 * Inspector. Child matrices are captured once per enable, and the children are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
/// <summary>
/// 指差し待機画面の背景用 Mesh.DrawMeshInstancedコンポーネント
/// </summary>
public class DrawChildrenTreesMeshInstanced : MonoBehaviour {
    [SerializeField] private Mesh _mesh;
    [Header("元マテリアル（幹と葉）")]
    [SerializeField] private Material _barkMaterial; 
    [SerializeField] private Material _foliageBaseMaterial;

    [Header("葉の色設定")]
    [SerializeField] private Color _foliageColor = Color.green;

    /// <summary>
    /// Index 0 is the bark material and index 1 the tinted foliage copy; each index also selects
    /// the mesh submesh to draw.
    /// </summary>
    private Material[] _materials;
    private Matrix4x4[] _matrices;
    private List<Transform> _childrenTR = new List<Transform>();

    private void OnEnable() {
        CreateMaterials();
        SetChildTransform();
    }

    private void OnDisable() {
        // Only the runtime copy is destroyed, because the bark material is an asset reference;
        // DestroyImmediate is used because Destroy is not allowed in edit mode.
        DestroyImmediate(_materials[1]);
    }

    private void Update() {
        // Update can run in the editor before OnEnable has built the arrays, so drawing waits
        // until both exist.
        if (_materials == null || _matrices == null) return;

        for (int i = 0; i < _materials.Length; i++) {
            Graphics.DrawMeshInstanced(_mesh, i, _materials[i], _matrices);
        }
    }

    private void CreateMaterials() {
        _materials = new Material[2];
        _materials[0] = _barkMaterial;

        // The base material is copied, so tinting changes only this component's foliage and not
        // the shared asset.
        _materials[1] = new Material(_foliageBaseMaterial);
        // DontSave keeps the temporary copy out of saved scenes.
        _materials[1].hideFlags = HideFlags.DontSave;
        _materials[1].SetColor("_Color", _foliageColor);
    }

    public void SetChildTransform() {
        _childrenTR.Clear();
        foreach (Transform child in gameObject.transform) {
            _childrenTR.Add(child);
        }
        for (int i = 0; i < _childrenTR.Count; i++) {
            _childrenTR[i].gameObject.SetActive(false);
        }
        
        _matrices = new Matrix4x4[_childrenTR.Count];
        for (int i = 0; i < _childrenTR.Count; i++) {
            var tr = _childrenTR[i];
            // World rotation is used directly, with local scale, so parent scale is not included.
            _matrices[i] = Matrix4x4.TRS(tr.position, tr.rotation, tr.localScale);
        }
    }
    
    void OnValidate() {
        // OnValidate can run before OnEnable has created the copy, hence the checks before
        // re-tinting.
        if (_materials != null && _materials.Length > 1 && _materials[1] != null) {
            _materials[1].SetColor("_Color", _foliageColor);
        }
    }
}
