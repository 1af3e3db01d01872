using UnityEngine;

/// <summary>
/// Prologue fade component referenced by Game's inspector field.
/// </summary>
public class PrologueFade : MonoBehaviour {
}
