// The host's part: the player prefab "BellaVanVRPlayerPrefab", an engine asset, built in code.
// Every public object field of the kit's components gets a child object named after the field,
// carrying that component (a sprite renderer for a plain object); a few nodes are then nested and
// the 3D controls are placed two units in front of the camera, where a head turn brings them
// under the gaze.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class PlayerPrefab
    {
        public const string Name = "BellaVanVRPlayerPrefab";

        /// <summary>Builds the prefab and registers it with Resources, outside the scene.</summary>
        public static GameObject Register()
        {
            GameObject root = new GameObject(Name);
            // Built inactive, so that no component wakes before its fields are filled.
            root.SetActive(false);
            BellaVanVRPlayerController player = root.AddComponent<BellaVanVRPlayerController>();

            BellaVanCameraController rig = (BellaVanCameraController)Add(typeof(BellaVanCameraController), root, "bellavanVRCam");
            rig.bellavanWorld = true;
            Nest(rig, "cameraWrapper", "leftCamera", "rightCamera", "retical", "reticalProgress", "stereoSeparator", "logoAd", "sensor");
            player.bellavanVRCam = rig;
            player.bellavanVRLeftCam = rig.leftCamera;
            player.bellavanVRRightCam = rig.rightCamera;
            player.bellavanVRCamRetical = rig.retical;
            Fill(player);
            rig.leftCamera.tag = player.leftCam.tag = "MainCamera";

            Nest(player, "leftCamWrapper", "leftCam", "normalCamRetical");
            Nest(player, "rightCamWrapper", "rightCam");
            Nest(player, "popupAlertArea3D", "loading3D", "loading3DText", "dialog3D");
            Nest(player, "dialog3D", "dialog3DText", "btnCloseDialog3D");
            Nest(player, "popupAlertArea2D", "loading2D", "loading2DText", "dialog2D");
            Nest(player, "dialog2D", "dialog2DText", "btnCloseDialog2D");
            Nest(player, "endCardArea3D", "btnEndCardCTA3D", "btnEndCardNotNow3D", "btnEndCardCTA3DText", "endCardBannerImage3D");
            Nest(player, "endCardArea2D", "btnEndCardCTA", "btnEndCardNotNow", "btnEndCardCTAText", "endCardBannerImage2D");
            Nest(player, "world2D", "plane2DBackground", "plane2D", "btnSkipAd2D", "logoAd2DMode");
            // The 2D screen at the worlds' scale, two units out and facing the eyes; the kit sizes the
            // plane and sets the skip button's and logo's offsets, and the logo's depth, in front of it.
            player.world2D.transform.localScale = new Vector3(100, 100, 100);
            player.plane2D.transform.localPosition = new Vector3(0, 0, 0.021f);
            player.plane2DBackground.transform.localPosition = new Vector3(0, 0, 0.022f);
            player.plane2D.transform.localRotation = player.plane2DBackground.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            player.btnSkipAd2D.transform.localPosition = new Vector3(0, 0, 0.02f);
            player.btnSkipAd2D.transform.localScale = new Vector3(0.004f, 0.004f, 0.0002f);
            player.dialog2DText.AddComponent<Text>();
            player.dialog3DText.AddComponent<TextMesh>();
            player.playerCanvas2D.AddComponent<RawImage>();
            foreach (GameObject g in new[] { player.playerCanvas2D, player.progressBarActive, player.progressBarActiveAd })
                g.AddComponent<RectTransform>();
            RectTransform seekBar = player.progressSeekBar.gameObject.AddComponent<RectTransform>();
            seekBar.localPosition = new Vector3(960, 60, 0);
            seekBar.sizeDelta = new Vector2(1600, 20);
            Place(player.btnCloseDialog3D, 10, 0);
            Place(player.btnEndCardCTA3D, 12, -8);
            Place(player.btnEndCardNotNow3D, 12, 8);

            PlaybackControls3DController controls = player.playbackControls3DController;
            controls.volumeBarSprites = Enumerable.Range(0, 11).Select(i => new Sprite { name = "volume" + i }).ToArray();
            Nest(controls, "lowerBarMenuArea", "btnVrMenu", "btnRecenterLower");
            Nest(controls, "upperBarMenuArea", "btnBack");
            Nest(controls, "activeButtonsGroup", "btnPlay", "btnPause", "btnVolumeDown", "btnVolumeUp", "btnRecenter", "btnClose",
                "volumeBar", "btnProgressBar", "btnProgressBarActive", "btnProgressBarActiveAd", "seekBarCollider");
            Place(controls.btnVrMenu, 35, 0);
            Place(controls.btnRecenterLower, 35, 0);
            Place(controls.btnPlay, 35, -20);
            Place(controls.btnPause, 35, -20);
            Place(controls.btnVolumeDown, 35, -10);
            Place(controls.volumeBar, 35, 0);
            Place(controls.btnVolumeUp, 35, 10);
            Place(controls.btnRecenter, 35, 20);
            Place(controls.btnClose, 45, 0);
            Place(controls.btnBack, -30, 0);
            Place(controls.btnSkipAd, 5, 15);
            foreach (GameObject bar in new[] { controls.btnProgressBar, controls.btnProgressBarActive, controls.btnProgressBarActiveAd, controls.seekBarCollider.gameObject })
            {
                Place(bar, 22, 0);
                bar.transform.localScale = new Vector3(1.2f, 0.06f, 0.02f);
            }

            Resources.Register(Name, root);
            root.SetActive(true);
            return root;
        }

        static Component Add(Type type, GameObject parent, string name)
        {
            GameObject node = new GameObject(name);
            node.transform.SetParent(parent.transform);
            Component component = node.AddComponent(type);
            if (type == typeof(VRButton))
            {
                node.AddComponent<SpriteRenderer>();
                node.AddComponent<BoxCollider>();
            }
            if (type.Assembly == typeof(BellaVanVRPlayerController).Assembly) Fill(component);
            return component;
        }

        /// <summary>Fills each empty public field that holds an object or a component.</summary>
        static void Fill(Component owner)
        {
            foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(owner) != null) continue;
                if (f.FieldType == typeof(GameObject)) f.SetValue(owner, Add(typeof(SpriteRenderer), owner.gameObject, f.Name).gameObject);
                else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(owner, Add(f.FieldType, owner.gameObject, f.Name));
            }
        }

        static GameObject Node(object owner, string field)
        {
            object value = owner.GetType().GetField(field).GetValue(owner);
            return value is Component ? ((Component)value).gameObject : (GameObject)value;
        }

        static void Nest(Component owner, string parent, params string[] children)
        {
            foreach (string child in children) Node(owner, child).transform.SetParent(Node(owner, parent).transform);
        }

        /// <summary>Two units out along a head turned by pitch (down) and yaw (right), facing back at it.</summary>
        static void Place(Component c, float pitch, float yaw) { Place(c.gameObject, pitch, yaw); }

        static void Place(GameObject g, float pitch, float yaw)
        {
            g.transform.localRotation = Quaternion.Euler(pitch, yaw, 0);
            g.transform.localPosition = g.transform.localRotation * new Vector3(0, 0, 2);
            g.transform.localScale = new Vector3(0.2f, 0.2f, 0.02f);
        }
    }
}
