/*
 * Keeps this MeshRenderer's sorting layer and order in line with the serialized fields.
 */
using UnityEngine;

public class SortingChanger : MonoBehaviour
{
    [SerializeField] private string _layerName = "Default";
    [SerializeField] private int _orderInLayer = 0;

    private MeshRenderer _meshRenderer;

    public string LayerName
    {
        get => _layerName;
        // The setter updates both the field and the renderer, looking the renderer up again on
        // each set.
        set => GetComponent<MeshRenderer>().sortingLayerName = _layerName = value;
    }

    public int OrderInLayer
    {
        get => _orderInLayer;
        set => GetComponent<MeshRenderer>().sortingOrder = _orderInLayer = value;
    }

    private void Awake()
    {
        LayerName = _layerName;
        OrderInLayer = _orderInLayer;
    }

    /// <summary>
    /// Runs in the editor when a value changes, so inspector edits show up without entering Play
    /// mode.
    /// </summary>
    private void OnValidate()
    {
        LayerName = _layerName;
        OrderInLayer = _orderInLayer;
    }
}
