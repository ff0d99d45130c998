/*
 * Picks which of several sphere or flat mesh renderers shows the current media and sets its
 * stereo-layout shader keyword. Each Set* method hides all renderers, leaves exactly one stereo
 * keyword enabled on the chosen one, activates it and returns it. That renderer can then go to
 * UpdateStereoMaterial so the AVPro ApplyToMesh and UpdateStereoMaterial components target it.
 * Awake insists both components exist and starts with every renderer hidden.
 */
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    [RequireComponent(typeof(ApplyToMesh), typeof(UpdateStereoMaterial))]
    public class MediaSphereController : MonoBehaviour
    {
        private ApplyToMesh applyToMesh;
        private UpdateStereoMaterial stereoMaterial;

        [SerializeField] private MeshRenderer sphereRegularVideo;
        [SerializeField] private MeshRenderer sphereRegularImage;
        [SerializeField] private MeshRenderer sphereEAC_MonoVideo;
        [SerializeField] private MeshRenderer sphereEAC_StereoVideo;
        [SerializeField] private MeshRenderer sphere2d;

        private void Awake()
        {
            applyToMesh = GetComponent<ApplyToMesh>();
            stereoMaterial = GetComponent<UpdateStereoMaterial>();

            // Throws so setup stops here rather than failing later in UpdateStereoMaterial.
            if (!applyToMesh || !stereoMaterial)
            {
                throw new Exception("MediaSphereController:Awake    Required fields not assigned");
            }

            DisableAllSpheres();
        }

        /// <summary>
        /// Unassigned renderer slots are skipped by the null checks.
        /// </summary>
        public void DisableAllSpheres()
        {
            if (sphereRegularVideo) sphereRegularVideo.gameObject.SetActive(false);
            if (sphereRegularImage) sphereRegularImage?.gameObject.SetActive(false);
            if (sphereEAC_MonoVideo) sphereEAC_MonoVideo?.gameObject.SetActive(false);
            if (sphereEAC_StereoVideo) sphereEAC_StereoVideo?.gameObject.SetActive(false);
            if (sphere2d) sphere2d?.gameObject.SetActive(false);
        }

        /// <summary>
        /// The keyword comes from the video type, e.g. VideoType.stereo_tb puts STEREO_TOP_BOTTOM
        /// on the regular video sphere.
        /// </summary>
        public Renderer SetRegularVideoSphere(VideoType videoType)
        {
            DisableAllSpheres();
            EnableOnlyKeyword(sphereRegularVideo, GetKeyword(videoType));
            sphereRegularVideo.gameObject.SetActive(true);
            return sphereRegularVideo;
        }

        public Renderer SetRegularImageSphere(VideoType videoType)
        {
            DisableAllSpheres();
            EnableOnlyKeyword(sphereRegularImage, GetKeyword(videoType));
            sphereRegularImage.gameObject.SetActive(true);
            return sphereRegularImage;
        }

        /// <summary>
        /// The EAC and 2D setters take no VideoType and use a fixed keyword.
        /// </summary>
        public Renderer SetEAC_MonoVideo()
        {
            DisableAllSpheres();
            EnableOnlyKeyword(sphereEAC_MonoVideo, "MONOSCOPIC");
            sphereEAC_MonoVideo.gameObject.SetActive(true);
            return sphereEAC_MonoVideo;
        }

        public Renderer SetEAC_StereoVideo()
        {
            DisableAllSpheres();
            EnableOnlyKeyword(sphereEAC_StereoVideo, "STEREO_LEFT_RIGHT");
            sphereEAC_StereoVideo.gameObject.SetActive(true);
            return sphereEAC_StereoVideo;
        }

        public Renderer Set2D()
        {
            DisableAllSpheres();
            EnableOnlyKeyword(sphere2d, "MONOSCOPIC");
            sphere2d.gameObject.SetActive(true);
            return sphere2d;
        }

        /// <summary>
        /// Call this after a Set* method. renderer.material in EnableOnlyKeyword gives the renderer
        /// its own material instance, which sharedMaterial then returns, so the keyword just set is
        /// on the material handed to AVPro. ForceUpdate comes last so the texture is applied to the
        /// newly assigned renderer.
        /// </summary>
        public void UpdateStereoMaterial(ref Renderer renderer)
        {
            applyToMesh.MeshRenderer = renderer;
            stereoMaterial._material = renderer.sharedMaterial;
            applyToMesh.ForceUpdate();
        }

        /// <summary>
        /// All four known keywords are cleared first, so a keyword left from an earlier layout
        /// cannot stay active alongside the new one.
        /// </summary>
        private void EnableOnlyKeyword(Renderer renderer, string keyword)
        {
            renderer.material.DisableKeyword("STEREO_CUSTOM_UV");
            renderer.material.DisableKeyword("STEREO_TOP_BOTTOM");
            renderer.material.DisableKeyword("STEREO_LEFT_RIGHT");
            renderer.material.DisableKeyword("MONOSCOPIC");
            renderer.material.EnableKeyword(keyword);
        }

        /// <summary>
        /// eac and mono map to MONOSCOPIC, eac_stereo and stereo_lr to STEREO_LEFT_RIGHT, and
        /// stereo_tb to STEREO_TOP_BOTTOM; any other value falls back to MONOSCOPIC.
        /// </summary>
        private string GetKeyword(VideoType type)
        {
            switch (type)
            {
                case VideoType.eac:
                case VideoType.mono:
                    return "MONOSCOPIC";
                case VideoType.eac_stereo:
                case VideoType.stereo_lr:
                    return "STEREO_LEFT_RIGHT";
                case VideoType.stereo_tb:
                    return "STEREO_TOP_BOTTOM";
                default:
                    return "MONOSCOPIC";
            }
        }
    }
}
