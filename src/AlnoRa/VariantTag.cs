/*
 * Component that stores a single integer variant on its GameObject.
 */
using UnityEngine;

namespace AlnoRa;

public sealed class VariantTag : MonoBehaviour
{
    public int Variant;
}
