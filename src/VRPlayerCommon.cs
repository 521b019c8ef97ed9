/*
 * Hides the scene's active display objects while a player prefab runs and restores them
 * afterwards. saveStates records each enabled camera, each active canvas and each active player
 * controller object with its activeSelf flag, then deactivates it. restoreStates reapplies those
 * flags in the reverse category order and clears the lists. The isStateSaved flag pairs the two
 * calls, so a repeated save or restore does nothing. createPrefab and destroyPrefab manage the
 * single player object kept in gameObjectInstance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class VRPlayerCommon
{
    private class GameObjectState
    {
        public GameObject gameObject;
        public bool active;

        public GameObjectState(GameObject _gameObject, bool _active)
        {
            this.gameObject = _gameObject;
            this.active = _active;
        }
    }

    /// <summary>
    /// Set by saveStates and cleared by restoreStates; it stops a second save from recording
    /// objects that are already hidden as inactive.
    /// </summary>
    private bool isStateSaved = false;
    private GameObject gameObjectInstance;
    private ArrayList savedCameraState;
    private ArrayList savedCanvasState;
    private ArrayList savedBellaVanVRPlayerControllerState;

    public VRPlayerCommon()
    {
        savedCameraState = new ArrayList();
        savedCanvasState = new ArrayList();
        savedBellaVanVRPlayerControllerState = new ArrayList();
    }

    protected void saveStates()
    {
        if (isStateSaved) return;
        isStateSaved = true;

        hideAllCameras();
        hideAllCanvases();
        // Controllers are searched after canvases are hidden. A controller under a hidden canvas
        // is no longer active, so it is not recorded and comes back with its canvas.
        hideAllBellaVanVRPlayer();
    }

    protected void restoreStates()
    {
        if (!isStateSaved) return;
        isStateSaved = false;

        // Restoring in the reverse of the hide order reactivates the later-hidden objects first.
        restoreBellaVanVRPlayersState();
        restoreCanvasesState();
        restoreCamerasState();
    }

    void hideAllCameras()
    {
        Camera[] cameras = Camera.allCameras;
        for (int i = 0; i < cameras.Length; i++)
        {
            savedCameraState.Add(new GameObjectState(cameras[i].gameObject, cameras[i].gameObject.activeSelf));
            cameras[i].gameObject.SetActive(false);
        }
    }

    void restoreCamerasState()
    {
        for (int i = 0; i < savedCameraState.Count; i++)
        {
            GameObjectState state = savedCameraState[i] as GameObjectState;
            // Unity's overloaded null check makes an object destroyed while hidden be skipped
            // instead of throwing.
            if (state.gameObject != null && state.gameObject.gameObject != null)
            {
                state.gameObject.gameObject.SetActive(state.active);
            }
        }
        // Clearing the list lets the next save start empty; without it, stale entries would be
        // restored again.
        savedCameraState.Clear();
    }

    void hideAllCanvases()
    {
        // FindObjectsOfType returns only active objects, so canvases that are already inactive are
        // neither recorded nor touched.
        Canvas[] canvases = UnityEngine.Object.FindObjectsOfType(typeof(Canvas)) as Canvas[];

        for (int i = 0; i < canvases.Length; i++)
        {
            savedCanvasState.Add(new GameObjectState(canvases[i].gameObject, canvases[i].gameObject.activeSelf));
            canvases[i].gameObject.SetActive(false);
        }
    }

    void restoreCanvasesState()
    {
        for (int i = 0; i < savedCanvasState.Count; i++)
        {
            GameObjectState state = savedCanvasState[i] as GameObjectState;
            if (state.gameObject != null && state.gameObject.gameObject != null)
            {
                state.gameObject.gameObject.SetActive(state.active);
            }
        }
        savedCanvasState.Clear();
    }


    void hideAllBellaVanVRPlayer()
    {
        BellaVanVRPlayerController[] panels = UnityEngine.Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)) as BellaVanVRPlayerController[];
        
        for (int i = 0; i < panels.Length; i++)
        {
            savedBellaVanVRPlayerControllerState.Add(new GameObjectState(panels[i].gameObject, panels[i].gameObject.activeSelf));
            panels[i].gameObject.SetActive(false);
        }
    }

    void restoreBellaVanVRPlayersState()
    {
        for (int i = 0; i < savedBellaVanVRPlayerControllerState.Count; i++)
        {
            GameObjectState state = savedBellaVanVRPlayerControllerState[i] as GameObjectState;
            if (state.gameObject != null && state.gameObject.gameObject != null)
            {
                state.gameObject.gameObject.SetActive(state.active);
            }
        }
        savedBellaVanVRPlayerControllerState.Clear();
    }

    protected BellaVanVRPlayerController createPrefab()
    {
        // Requires a prefab named "BellaVanVRPlayerPrefab" under a Resources folder with a
        // BellaVanVRPlayerController component, or the result is null.
        gameObjectInstance = UnityEngine.Object.Instantiate(Resources.Load("BellaVanVRPlayerPrefab", typeof(GameObject))) as GameObject;
        return gameObjectInstance.GetComponent("BellaVanVRPlayerController") as BellaVanVRPlayerController;
    }

    protected void destroyPrefab()
    {
        // Destroy is deferred until after the current frame, so the object still exists briefly
        // after this call.
        UnityEngine.Object.Destroy(gameObjectInstance);
        gameObjectInstance = null;
    }
}
