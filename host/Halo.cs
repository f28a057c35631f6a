// Unity's built-in halo light component, which the game looks up by its type name ("Halo") on the
// police cars' lights. A scene component only: it keeps its enabled state.
using UnityEngine;

public class Halo : Behaviour
{
}
