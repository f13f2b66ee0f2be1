using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    /// <summary>
    /// Puts an Evmevo channel on the renderer of its game object: creates the channel, applies
    /// its media to the material (or into the logo placements of the material's own texture)
    /// and measures how visible the object is.
    /// </summary>
    public class EvmevoTextureManager : MonoBehaviour
    {
        public EvmevoChannelSO Channel;
        public LogoPlacement[] LogoPlacements;

        private EvmevoChannelInfo _channelInfo = null;
        private Renderer _renderer = null;
        private Mesh _mesh = null;
        private Vector3 _originalLossyScale;
        private readonly List<GameObject> _interferingObjects = new List<GameObject>();

        private double _visibility = 0.0;
        private double _viewability = 0.0;
        private double _angle = 180.0;
        private bool _meetsLimits = false;

        private bool HasLogoPlacements { get { return LogoPlacements != null && LogoPlacements.Length > 0; } }

        #region Unity messages

        void Start()
        {
            _renderer = GetComponent<Renderer>();
            _mesh = GetComponent<MeshFilter>().mesh;
            _originalLossyScale = transform.lossyScale;
            Update();
        }

        //The channel is created at the first frame at which the SDK runs, whenever the game starts it, and the native side has room for it
        void Update()
        {
            if (_channelInfo == null && EvmevoCore.State != SDKState.Disabled)
            {
                CreateChannel();
            }
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            if (_channelInfo != null)
            {
                AudioManager.FillAudioBuffers(data, channels, _channelInfo);
            }
        }

        void OnDestroy()
        {
            Release();
        }

        #endregion

        #region Channel hooks

        private void CreateChannel()
        {
            EvmevoChannel channel = Channel.ChannelData;

            //Logo placements read the raw buffer as Color32
            if (channel.TextureFormat == EvmevoTextureFormat.AUTOMATIC)
            {
                channel.TextureFormat = HasLogoPlacements ? EvmevoTextureFormat.RGBA8888 : TextureFormatInfo.GetTextureFormatAutomatically(channel);
            }

            int nativeId = EvmevoNative.TextureCreateInstance(channel.ChannelName, channel.ChannelTags, channel.AspectRatio,
                channel.AllowsImages, channel.AllowsVideos, channel.AllowsInteractive, channel.StaticContent,
                channel.ForcedWidth, channel.ForcedHeight, (int)channel.TextureFormat);
            EvmevoChannelInfo channelInfo = ChannelManager.CreateOrGet(nativeId, channel, !HasLogoPlacements);
            if (channelInfo == null)
            {
                return;
            }
            channelInfo.isLogo = HasLogoPlacements;

            if (HasLogoPlacements)
            {
                ModifiedTextureInfo modifiedTexture = ModifiedTextureInfo.CreateFromTextureOrGet(_renderer.material.mainTexture, true, channel.ChannelName);
                if (modifiedTexture != null)
                {
                    foreach (LogoPlacement placement in LogoPlacements.Where(lp => lp.enabled))
                    {
                        placement.Setup(channel.ChannelName, false, false, channel.AllowShrinkToFit);
                        modifiedTexture.Attach(placement);
                    }
                    _renderer.material.mainTexture = modifiedTexture.texture;
                }
            }

            channelInfo.FallbackTimer = channel.FallbackTimeout;

            if (channel.AllowAudioSupport)
            {
                AudioManager.AttachSourceToObject(gameObject, true);
                channelInfo.AudioSampleRate = AudioManager.GetCurrentSampleRate(true);
            }

            OnChannelInitialized(channelInfo);
        }

        /// <summary>
        /// Adds this object's hooks to those that ChannelManager and ChannelEventManager invoke on
        /// the channel: every object on the channel shows its media and is measured.
        /// </summary>
        private void OnChannelInitialized(EvmevoChannelInfo channelInfo)
        {
            _channelInfo = channelInfo;
            channelInfo.ApplyMaterialWithTexture += ApplyMaterialWithTexture;
            channelInfo.UpdateWithNextChannelInfo += UpdateWithNextChannelInfo;
            channelInfo.ApplyShrinkToFit += ApplyShrinkToFit;
            channelInfo.OnChannelEmpty += PlayFallback;
            channelInfo.UpdateVisibilityStats += UpdateVisibilityStats;
            channelInfo.SetVisibilityStats += SetVisibilityStats;
            channelInfo.ResetVisibilityStats += ResetVisibilityStats;
            channelInfo.OnCoreDisable += Release;
        }

        private void Release()
        {
            if (_channelInfo != null)
            {
                _channelInfo.ApplyMaterialWithTexture -= ApplyMaterialWithTexture;
                _channelInfo.UpdateWithNextChannelInfo -= UpdateWithNextChannelInfo;
                _channelInfo.ApplyShrinkToFit -= ApplyShrinkToFit;
                _channelInfo.OnChannelEmpty -= PlayFallback;
                _channelInfo.UpdateVisibilityStats -= UpdateVisibilityStats;
                _channelInfo.SetVisibilityStats -= SetVisibilityStats;
                _channelInfo.ResetVisibilityStats -= ResetVisibilityStats;
                _channelInfo.OnCoreDisable -= Release;
                if (HasLogoPlacements)
                {
                    ModifiedTextureInfo.Release(_channelInfo.PublicData.ChannelName);
                }
                ChannelManager.DestroyTextureInstance(_channelInfo);
                _channelInfo = null;
            }
        }

        private void PlayFallback()
        {
            Fallback.PlayFallbackIfNeeded(_channelInfo);
        }

        //With logo placements, their texture stays on the material; media that the engine loads gets its shader info with its texture
        private void ApplyMaterialWithTexture()
        {
            if (!_channelInfo.isLogo)
            {
                _renderer.material.mainTexture = _channelInfo.activeTexture;
                UpdateWithNextChannelInfo(_channelInfo.channelInfoSetup);
            }
        }

        private void UpdateWithNextChannelInfo(NextChannelInfoSetup setup)
        {
            Material material = _renderer.material;
            if (ShaderUtility.DetectEvmevoShaderMaterial(material))
            {
                ShaderUtility.UpdateEvmevoShaderWithNewInfo(material, setup.ShouldSwitchRB ? 1 : 0, setup.VisibleNormWidth, setup.MediaClass, material);
            }
        }

        /// <summary>
        /// SHRINK_TO_FIT scales the object down to the media's aspect ratio; ZOOM_TO_FILL keeps
        /// the object's size and crops the media through the material's texture scale and offset.
        /// </summary>
        private void ApplyShrinkToFit()
        {
            float mediaAspect = _channelInfo.channelInfoSetup.AspectRatio;
            if (!(mediaAspect > 0.0f))
            {
                return;
            }

            Vector3 planeSize = Vector3.Scale(_mesh.bounds.size, _originalLossyScale);
            float planeAspect = planeSize.x / planeSize.y;
            Material material = _renderer.material;
            Vector3 desiredLossyScale = _originalLossyScale;
            Vector2 textureScale = Vector2.one;
            if (_channelInfo.channelInfoSetup.ScaleMode == (int)NativeScaleMode.SHRINK_TO_FIT)
            {
                if (mediaAspect > planeAspect)
                {
                    desiredLossyScale.y *= planeAspect / mediaAspect;
                }
                else
                {
                    desiredLossyScale.x *= mediaAspect / planeAspect;
                }
            }
            else
            {
                textureScale = mediaAspect > planeAspect ? new Vector2(planeAspect / mediaAspect, 1.0f) : new Vector2(1.0f, mediaAspect / planeAspect);
            }

            transform.localScale = EvmevoMath.AdjustLocalScaleToWorldSpace(transform.localScale, transform.lossyScale, desiredLossyScale);
            material.mainTextureScale = textureScale;
            material.mainTextureOffset = (Vector2.one - textureScale) / 2.0f;
        }

        #endregion

        #region Visibility

        /// <summary>
        /// Measures the object at a visibility tick: the share of the screen it covers, its angle
        /// to the camera and the share of its surface that is seen. visibilityCount counts the
        /// consecutive ticks at which one of the channel's objects meets the limits.
        /// </summary>
        private void UpdateVisibilityStats()
        {
            ResetVisibilityStats();

            Camera camera = EvmevoCamera.ActiveCamera;
            Vector3[] corners = EvmevoMath.GetMeshBoundingBox(_mesh.vertices).Select(c => transform.TransformPoint(c)).ToArray();
            List<Vector2> screenCorners = corners.Select(c => (Vector2)EvmevoCamera.WorldToDisplay(c)).ToList();

            //The screen corners of a plane that faces the camera run clockwise, which this answers with true
            bool measurable = camera != null && _renderer.enabled
                && corners.All(EvmevoCamera.IsObjectInFrontOfCamera)
                && EvmevoMath.IsRectangleFacingOppositeDirection(screenCorners);

            if (measurable)
            {
                _visibility = EvmevoMath.CalculateScreenScore(screenCorners, EvmevoCamera.GetDisplayCorners()) * 100.0;
                _angle = EvmevoMath.CalculatePlacementAngle(camera, corners[0], corners[1], corners[2], corners[3]);
                _viewability = MeasureViewability(camera, corners) * 100.0;
            }

            _meetsLimits = _visibility > 0.0 && _viewability > 0.0
                && _visibility >= LimitsUtility.GetMinVisibility()
                && _viewability >= LimitsUtility.GetMinViewability()
                && _angle <= LimitsUtility.GetMaxAngle();

            //The last of the channel's objects to be measured counts the tick
            Delegate[] measured = _channelInfo.UpdateVisibilityStats.GetInvocationList();
            if (ReferenceEquals(measured[measured.Length - 1].Target, this))
            {
                bool meetsLimits = measured.Any(m => ((EvmevoTextureManager)m.Target)._meetsLimits);
                _channelInfo.visibilityCount = meetsLimits ? _channelInfo.visibilityCount + 1 : 0;
            }
        }

        /// <summary>
        /// The share of points spread on the plane that are inside the camera's view, not covered
        /// by a canvas rect and hit first by this object. Each such point is audited.
        /// </summary>
        private double MeasureViewability(Camera camera, Vector3[] corners)
        {
            Vector3[] points = EvmevoMath.DistributePointsOnPlane(corners);
            Vector2[] viewCorners = EvmevoCamera.GetViewportRectCorners();
            Material material = _renderer.material;
            bool isEvmevoShader = ShaderUtility.DetectEvmevoShaderMaterial(material);
            bool flipX = isEvmevoShader && ShaderUtility.DetectShaderFlipX(material) != 0;
            bool flipY = isEvmevoShader && ShaderUtility.DetectShaderFlipY(material) != 0;
            int seenPoints = 0;

            _interferingObjects.Clear();
            EvmevoPhysicsUtility.BeginRaycast?.Invoke(gameObject);
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 screenPoint = EvmevoCamera.WorldToDisplay(points[i]);
                Vector3 closestPoint;
                if (EvmevoMath.IsPointWithinRect(screenPoint, viewCorners)
                    && !CanvasObstructionManager.IsPointBlocked(screenPoint, _interferingObjects)
                    && EvmevoPhysicsUtility.CheckRaycast(gameObject, ~0, _interferingObjects, camera, screenPoint, out closestPoint))
                {
                    seenPoints++;

                    //Points run row by row from the top-left corner; the place is measured from the bottom-left
                    int column = i % EvmevoMath.RaycastScanWidth;
                    int row = i / EvmevoMath.RaycastScanWidth;
                    Vector3 place = new Vector3((column + 0.5f) / EvmevoMath.RaycastScanWidth, 1.0f - (row + 0.5f) / EvmevoMath.RaycastScanHeight, 0.0f);
                    Texture texture = material.mainTexture;
                    Vector2 texel = texture != null ? new Vector2(place.x * texture.width, place.y * texture.height) : Vector2.zero;
                    AuditColorUtility.AuditColor(_channelInfo.playbackToken, texel, place, flipX, flipY);
                }
            }
            EvmevoPhysicsUtility.EndRaycast?.Invoke(gameObject);

            return (double)seenPoints / points.Length;
        }

        //The channel reports the best of its objects' measures
        private void SetVisibilityStats()
        {
            _channelInfo.Visibility = Math.Max(_channelInfo.Visibility, _visibility);
            _channelInfo.Viewability = Math.Max(_channelInfo.Viewability, _viewability);
            _channelInfo.Angle = Math.Min(_channelInfo.Angle, _angle);
        }

        private void ResetVisibilityStats()
        {
            _visibility = 0.0;
            _viewability = 0.0;
            _angle = 180.0;
        }

        #endregion
    }
}
