/*
 * Shows one of its two children depending on one bit of a seed: bit number group selects the
 * second child, negative inverts that choice, and additive keeps the first child visible as well.
 */
using UnityEngine;

public class VariantPart : MonoBehaviour
{
    public int group;
    public bool additive;
    public bool negative;

    private int mSeed;

    private void Awake()
    {
        if (transform.childCount != 2)
        {
            Debug.LogError(gameObject.name + ": VariantPart must have exactly two children!");
            return;
        }

        _UpdateVariant();
    }

    private void _UpdateVariant()
    {
        var t = transform;
        if (t.childCount != 2)
            return;

        // E.g. seed 5 with group 2 gives (5 >> 2) & 1 = 1, so the second child is shown.
        var state = ((mSeed >> group) & 1) == 0 ? false : true;
        if (negative)
            state = !state;

        t.GetChild(0).gameObject.SetActive(!state || additive);
        t.GetChild(1).gameObject.SetActive(state);
    }

    public void UpdateVariant(int seed)
    {
        mSeed = seed;
        _UpdateVariant();
    }
}
