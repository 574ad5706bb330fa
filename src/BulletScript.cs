/*
 * Lets only the owning instance despawn its networked object once five seconds of frame time have
 * passed.
 */
using Unity.Netcode;
using UnityEngine;

public class BulletScript :NetworkBehaviour
{
    private float timer = 5f;

    private void Update()
    {
        if (!IsOwner) return;

        timer -= Time.deltaTime;

        if(timer < 0)
        {
            gameObject.GetComponent<NetworkObject>().Despawn();
        }
    }
}
