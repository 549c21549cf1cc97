using UnityEngine;

/// <summary>
/// The launcher: PlayCode turns its transform and plays its AudioSource on each shot.
/// </summary>
public class BombCode : MonoBehaviour
{
}
