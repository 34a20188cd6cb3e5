/*
 * Asset with flags for needing a direction or object, plus related direction and adjective
 * keywords.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class Keyword : ScriptableObject {
    public bool requiresDirection;
    public Keyword[] directions;
    public bool requiresObject;
    public Keyword[] adjectives;
}
