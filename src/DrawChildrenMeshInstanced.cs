/*
 * Renders one mesh at the pose of every child transform using GPU instancing. SetChildTransform
 * runs on enable: it captures the children's world position, world rotation and local scale into
 * matrices and deactivates the children. Each Update then draws every material from that matrix
 * snapshot. Moving children later has no effect until SetChildTransform is called again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 指差し待機画面の背景用 Mesh.DrawMeshInstancedコンポーネント
/// </summary>
public class DrawChildrenMeshInstanced : MonoBehaviour {
	[SerializeField] private Mesh _mesh;
	[SerializeField] private Material[] _materials;

	private List<Transform> _childrenTR = new List<Transform>();

	private Matrix4x4[] _matrices;

	private void OnEnable () {
		SetChildTransform();
	}

	private void Update () {
		// The material index is also the submesh index, so material i shades submesh i;
		// Graphics.DrawMeshInstanced accepts at most 1023 matrices per call.
		for(int i = 0; i < _materials.Length; i++) {
			Graphics.DrawMeshInstanced(_mesh, i, _materials[i], _matrices);
		}
	}
	
	#region SetChildTransform
	
	public void SetChildTransform () {
		_childrenTR.Clear();
		foreach(Transform child in gameObject.transform) {
			_childrenTR.Add(child);
		}
		for(int i = 0; i < _childrenTR.Count; i++) {
			_childrenTR[i].gameObject.SetActive(false);
		}
		
		_matrices = new Matrix4x4[_childrenTR.Count];
		for(int i = 0; i < _childrenTR.Count; i++) {
			var pos = _childrenTR[i].position;
			Quaternion quaternion = Quaternion.Euler(_childrenTR[i].eulerAngles);
			// Local scale is combined with world position and rotation, so any scale on the parent
			// is not included in the matrix.
			var scale = _childrenTR[i].localScale;
			
			_matrices[i] = Matrix4x4.TRS(pos, quaternion, scale);
		}
	}
	
	#endregion
}
