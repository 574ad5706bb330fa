using Unity.Netcode;
using UnityEngine;
using Cinemachine;

public class BulletsSpawner : NetworkBehaviour
{
    [SerializeField] GameObject BullerPrefab;

    [SerializeField] float speed = 1;

    // Update is called once per frame
    void Update()
    {
        if (!IsOwner) return;

        // Right mouse button fires. A host spawns locally, and a client asks the server through an
        // RPC.
        if(Input.GetMouseButtonDown(1))
        {
            if(IsServer) {
                SpawnBullet();
                return;
            }

            SpawnBulletServerRpc();
        }
    }
    [ServerRpc(RequireOwnership = true)]
    private void SpawnBulletServerRpc()
    {
        SpawnBullet();
    }

    private void SpawnBullet()
    {
        // The bullet is network spawned after its velocity is set, so every scene gets it.
        GameObject bullet = Instantiate(BullerPrefab, transform.position, transform.rotation);
        bullet.GetComponent<Rigidbody>().velocity = transform.forward * speed;
        bullet.GetComponent<NetworkObject>().Spawn();
    }
}
