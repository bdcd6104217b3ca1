/*
 * Builds a row of Cube objects after a delay and keeps the list that Cube.Damage reads to find the
 * front cube. The row size comes from PlayerPrefs saved on quit. Failing that, a saved white-cube
 * HP spawns a white cube and no row. Otherwise ten cubes are built. When a cube dies it calls
 * MoveForward, which clears every tween and then slides the survivors left by one spacing. Update
 * turns the spawner to match the camera mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unify;
using GameAnalyticsSDK;
using GunBreaker.Managers;

[Obsolete("Deprecated: Please use the new BlockLineManager to create lines of block.")]
public class CubeSpawner : MonoBehaviour
{
    /// <summary>
    /// Entries for destroyed cubes stay in the list and compare equal to null. The list is emptied
    /// only by Spawn.
    /// </summary>
    public List<Cube> CurrentCubes = new List<Cube>();
    public GameObject CubePrefab;
    public float CubesDistance;

    public void Spawn(float delay = 0)
    {
        CurrentCubes.Clear();
        StartCoroutine(spawn(delay));
    }

    public void Despawn()
    {
        foreach (Cube c in CurrentCubes)
        {
            if (c != null)
                Destroy(c.gameObject);
        }

        // Stops a pending spawn or moveForward coroutine. The list itself is left as it is.
        StopAllCoroutines();
    }

    IEnumerator spawn(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3 position = Vector3.zero;
        int blocks;

        // A saved row takes priority over a saved white cube, and each key is deleted once it is
        // read.
        if (PlayerPrefs.HasKey("LastSessionCubes"))
        {
            blocks = PlayerPrefs.GetInt("LastSessionCubes");
            PlayerPrefs.DeleteKey("LastSessionCubes");
        }else if (PlayerPrefs.HasKey("LastSessionWhiteCube") )
        {
            var wCube = GameObject.Instantiate(CubePrefab.GetComponent<Cube>().WhiteCubePrefab, transform.position, CubePrefab.GetComponent<Cube>().WhiteCubePrefab.transform.rotation);
            wCube.GetComponent<WhiteCube>().StartHP = PlayerPrefs.GetFloat("LastSessionWhiteCube");
            PlayerPrefs.DeleteKey("LastSessionWhiteCube");
            // With zero blocks the loop is skipped, but continuous firing and the analytics event
            // below still run.
            blocks = 0;
        }
        else
            blocks = 10;

        // For example, with 3 blocks and CubesDistance 2, local x values are 0, 2 and 4. Index 0
        // is FirstCube and index 2 is LastCube.
        for (var i = 0; i < blocks; i++)
        {
            var cube = GameObject.Instantiate(CubePrefab, Vector3.zero, Quaternion.identity, transform).GetComponent<Cube>();
            cube.transform.localPosition = position;

            cube.FirstCube = i == 0;
            cube.CubeSpawner = this;
            cube.LastCube = (i == blocks - 1);

            CurrentCubes.Add(cube);

            position += Vector3.right * CubesDistance;

        }
     
        PlayerActionManager.Instance.StartContinuosFiring();

        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "game");
    }

    public void MoveForward(float delay)
    {
        // With its tween cleared, the new front cube is not FirstCube, so it refuses damage until
        // the delayed Move starts.
        foreach (Cube c in CurrentCubes)
        {
            if (c != null)
                c.ClearAnimation();
        }

        StartCoroutine(moveForward(delay));
    }

    IEnumerator moveForward(float delay)
    {
        // Each cube gets a fresh tween after the wait, and it rejects damage while that tween
        // plays.
        yield return new WaitForSeconds(delay);

        foreach (Cube c in CurrentCubes)
        {
            if (c != null)
                c.Move(Vector3.left * CubesDistance);
        }
    }

    void OnApplicationQuit()
    {
        // Only the alive cubes' count and the front cube's HP are saved, and the rebuilt row
        // starts from position 0.
        List<Cube> aliveCubes = CurrentCubes.Where(c => c != null).ToList();

        if (aliveCubes.Count > 0)
        {
            PlayerPrefs.SetInt("LastSessionCubes", aliveCubes.Count);
            PlayerPrefs.SetFloat("LastSessionCubeHP", (float)aliveCubes.First().HP);
        }else if ( WhiteCube.CurrentWhiteCube != null)
        {
            PlayerPrefs.SetFloat("LastSessionWhiteCube", (float)WhiteCube.CurrentWhiteCube.StartHP);
        }

    }

	void Update() 
	{
		// Runs every frame: z is -90 when the camera mode is RightSide, and 0 otherwise.
		transform.eulerAngles = new Vector3(0,0,CameraManager.CameraMode == CameraMode.RightSide ? -90:0);
	}
}
