/*
 * Represents a load that picks one car prefab by weighted chance on each spawn and shows only its
 * pooled mesh. On the first crash it swaps that mesh for a real car from the vehicle pool, which
 * takes on the crashing vehicle's velocity. OnSpawned and OnDespawned pair mesh creation with mesh
 * release.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarTruckLoad : MonoBehaviour 
{
    public List<Car> cars;
    /// <summary>
    /// Optional per-entry weights; a positive value at index i replaces cars[i].carSpawnFact.
    /// </summary>
    public List<float> spawnFacts;

    [HideInInspector]
    public CarMeshPool.MeshInstance mCarMesh;
    [HideInInspector]
    public Car mCarPrefab;
    bool mHasCrashed;

    void DestroyMesh()
    {
        if (mCarMesh != null)
        {
            CarMeshPool.Instance.Despawn(mCarMesh);
            mCarMesh = null;
        }
    }
    void CreateMesh()
    {
        DestroyMesh();

        // With no mesh pool, no picked prefab or no mesh transform, nothing is shown.
        if (CarMeshPool.Instance == null ||
            mCarPrefab == null || mCarPrefab.meshTransform == null)
        {
            return;
        }

        Transform thisTransform = transform;
        mCarMesh = CarMeshPool.Instance.Spawn(
            mCarPrefab, thisTransform.position, thisTransform.rotation);

        if (mCarMesh != null)
        {
            mCarMesh.mesh.localScale = mCarPrefab.transform.localScale;
            mCarMesh.mesh.parent = thisTransform;
        }
    }
    void PickCar()
    {
        float total = 0;
        for (int i = 0; i < cars.Count; ++i)
        {
            if (cars[i] == null)
            {
                continue;
            }

            float fact = cars[i].carSpawnFact;
            if (i < spawnFacts.Count && spawnFacts[i] > 0)
            {
                fact = spawnFacts[i];
            }
            total += fact;
        }
        
        // Walks the cumulative weights and keeps the last non-null car reached before the offset
        // passes the random value. Example: with weights 1 and 3 (total 4), a value of 0.5 stops
        // at index 1 with car 0, while 2.5 passes both entries and yields car 1. If there are no
        // non-null cars, the prefab stays null.
        float randomValue = Random.value*total;
        float offset = 0;
        Car prefab = null;
        for (int i = 0; i < cars.Count; ++i)
        {
            if (randomValue < offset)
            {
                break;
            }
            
            if (cars[i] == null)
            {
                continue;
            }
            
            prefab = cars[i];
            float fact = prefab.carSpawnFact;
            if (i < spawnFacts.Count && spawnFacts[i] > 0)
            {
                fact = spawnFacts[i];
            }
            offset += fact;
        }
        mCarPrefab = prefab;
    }
    void OnCrashed(Car parentCar)
    {
        // The flag lets only the first crash per spawn produce a real car.
        if (mHasCrashed)
        {
            return;
        }

        mHasCrashed = true;
        DestroyMesh();

        if (mCarPrefab == null)
        {
            return;
        }

        Transform thisTransform = transform;
        Transform newCarT =
            Autobahn.Instance.VehiclesPool.Spawn(
                mCarPrefab.transform, thisTransform.position, thisTransform.rotation);

       
        // A car freed by the player is tagged Decor for one second and then Untagged, and the
        // first child of this load is destroyed at once.
        if (parentCar.tag == "Player")
        {
            Hackervan.SetTagRecursively(newCarT.gameObject, "Decor");
            StartCoroutine(Hackervan.WaitAndSetTag(1f, newCarT.gameObject, "Untagged"));
            //Do not allow multiple hackervans
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        Car car = newCarT.GetComponent<Car>();
        car.InitWithCrash(Autobahn.Instance, parentCar.Velocity, 0.0f);
    }
    void OnSpawned()
    {
        mHasCrashed = false;
        PickCar();
        CreateMesh();
    }
    void OnDespawned()
    {
        DestroyMesh();
        mCarPrefab = null;
    }
}
