/*
 * Tile type settings; GetRandomMaterial picks uniformly with Unity's integer Random.Range, whose
 * upper bound is exclusive, so Materials must not be empty.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Design/World/Tile Type")]
public class TileTypeDataCard : ScriptableObject
{
    public string Name;
    public string DisplayName;
    public Sprite Icon;
    public Material[] Materials;
    public int Height;
    public int Variance;
    public bool HasWater;
    public GameObject BushObject;
    public StatusEffectDataCard StatusEffect;

    public Material GetRandomMaterial()
    {
        return Materials[Random.Range(0, Materials.Length)];
    }
}
