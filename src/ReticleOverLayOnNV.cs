/*
 * Draws an overlay icon inside a picture-in-picture scope that marks where a laser's dot sits
 * relative to the scope's line of sight. DrawGUI returns early unless a TNH manager exists and has
 * a hold point, a TAH reticle or an active supply point. It then turns the overlay camera's field
 * of view into pixels per degree. When the laser is active, it sets the hostile material pass and
 * passes the dot's transform to DrawTransformIcon. That method turns the dot's direction into
 * angles and then pixels through EulerAngleToDirection, sizes the icon by distance, keeps it
 * inside a circular or rectangular border and draws a quad through DrawIcon.
 */
using System;
using System.Collections.Generic;
using FistVR;
using UnityEngine;

public class ReticleOverLayOnNV : PIPScopeGUIDrawer
{
    public Material uiMaterial;

    public Texture2D hostileTexture;
    public Color hostileColor = new Color(0.9f, 0.3f, 0.25f, 0.8f);

    public float iconSize = 32f;
    public float iconEdgeOffset = 8f;
    public bool scaleWithDistance = true;
    /// <summary>
    /// These are the lower and upper pixel bounds for the distance-scaled size, and they only
    /// matter when scaleWithDistance is true.
    /// </summary>
    public Vector2 iconSizeMinMax = new Vector2(16f, 64f);
    public bool forceCircularBorder = false;
    public LaserLight laser;

    public override void DrawGUI(PIPScope scope, Canvas canvas, Vector2 canvasSize)
    {
	    if(GM.TNH_Manager == null)
	    {
        	return;
        }
        bool hasNextHoldPoint = GM.TNH_Manager.CurHoldPoint != null;
        
        bool hasNextTAHPoint = GM.TNH_Manager.TAHReticle != null;

        List<int> activeSupplyPointIndicies = GM.TNH_Manager.ActiveSupplyPointIndicies();
        bool anySupplyPoints = activeSupplyPointIndicies.Count > 0;
        // Drawing goes ahead if at least one of a hold point, an active supply point or a TAH
        // reticle is present.
        if (!hasNextHoldPoint && !anySupplyPoints && !hasNextTAHPoint)
        {
            return;
        }

        float largestCanvasSize = Mathf.Max(canvasSize.x, canvasSize.y);
        float smallestCanvasSize = Mathf.Min(canvasSize.x, canvasSize.y);

        // Directions are measured from the thermal camera when thermal is on and that camera
        // exists, and from the regular scope camera otherwise.
        Transform scopeTransform = scope.enableThermal && (scope.thermalScopeCam != null) ? scope.thermalScopeCam.transform : scope.scopeCam.transform;

        float overlayFOV;
        // While thermal is on, a positive thermalOverlayFOV overrides the camera's own field of
        // view.
        if (scope.enableThermal && scope.thermalOverlayFOV > 0f)
            overlayFOV = scope.thermalOverlayFOV;
        else
            overlayFOV = GetCameraFov(scope.enableThermal && (scope.thermalScopeCam != null) ? 
                                      scope.thermalScopeCam.cam : scope.pipScopeCam.cam);

        // This is pixels per degree along the canvas's longer side, which pairs with GetCameraFov
        // returning the wider angle: a 512-pixel canvas with a 10 degree FOV gives 51.2.
        float degreesToPixels = largestCanvasSize / overlayFOV;

        if(laser.IsActive)
        {
            // Sets the uiMaterial/Hostile style
            this.uiMaterial.mainTexture = this.hostileTexture;
            this.uiMaterial.color = this.hostileColor;
            // SetPass comes after the texture and color are set, because DrawMeshNow in DrawIcon
            // draws with whichever pass is active at that moment.
            this.uiMaterial.SetPass(0);

            DrawTransformIcon(scope, scopeTransform, canvasSize, degreesToPixels, laser.laserDot.gameObject.transform);
        }
    }

    public float GetCameraFov(Camera cam)
    {
        // Unity uses vertical FOV
        if(cam.aspect > 1)
        {
            // Returns horizontal fov
            return VerticalToHorizontalFOV(cam.fieldOfView, cam.aspect);
        }
        return cam.fieldOfView;
    }


    public void DrawIcon(Vector2 position, Vector2 size)
    {
        // The translation is the position minus half the size on each axis, and the quad is scaled
        // to the icon size in x and y.
        Matrix4x4 m = Matrix4x4.TRS(new Vector3(position.x - (size.x * 0.5f), position.y - (size.y * 0.5f), 0), Quaternion.identity, new Vector3(size.x, size.y, 1));
        Graphics.DrawMeshNow(PIPScopeGUIUtility.GetQuad(), m);
    }

    public void DrawTransformIcon(PIPScope scope, Transform scopeTransform, Vector2 canvasSize, float degreesToPixels, Transform iconTarget)
    {
        // In the scope's local space +z is the scope's forward, so the look rotation's Euler
        // angles give yaw and pitch away from the sight line.
        Vector3 pointInLocalSpace = scopeTransform.worldToLocalMatrix.MultiplyPoint3x4(iconTarget.position);
        Vector3 normalizedPoint = Vector3.Normalize(pointInLocalSpace);
        Vector3 eulerAngleFromForward = Quaternion.LookRotation(normalizedPoint).eulerAngles;

        Vector2 rawIconPos = this.EulerAngleToDirection(eulerAngleFromForward, degreesToPixels);

        float currIconSize = this.iconSize;
        if (scaleWithDistance)
        {
            // Thermal Scaling
            currIconSize *= 25.0f;
            float dist = pointInLocalSpace.magnitude;
            // Size falls with distance: 32 × 25 = 800, and 800 divided by 20 m gives 40 pixels,
            // clamped to 16–64. The 0.001 floor avoids dividing by zero when the target is at the
            // scope.
            currIconSize /= Mathf.Max(0.001f, dist);
            currIconSize = Mathf.Clamp(currIconSize, iconSizeMinMax.x, iconSizeMinMax.y);

        }
        // This rounds the size to an even pixel count so that half of it is whole, for example
        // 37.4 becomes 38.
        currIconSize = Mathf.Round(currIconSize * 0.5f) * 2;

        if (scope.thermalOverlayCircular || forceCircularBorder)
        {
            // This is the largest radius that keeps the whole icon plus the edge offset inside the
            // circle: a 512 canvas with a 32-pixel icon and an offset of 8 gives 232.
            float maxCircleRadius = ((Mathf.Min(canvasSize.x, canvasSize.y) - currIconSize) * 0.5f) - iconEdgeOffset;
            float sqrDist = (rawIconPos.x * rawIconPos.x) + (rawIconPos.y * rawIconPos.y);
            if (sqrDist > (maxCircleRadius * maxCircleRadius))
            {
                // This pulls the position back along the same direction onto that radius.
                rawIconPos *= maxCircleRadius / Mathf.Sqrt(sqrDist);
            }
        }
        else
        {
            Vector2 canvasForIcons = new Vector2(((canvasSize.x - currIconSize) * 0.5f) - iconEdgeOffset,
                                        ((canvasSize.y - currIconSize) * 0.5f) - iconEdgeOffset);
            if (Mathf.Abs(rawIconPos.x) > canvasForIcons.x || Mathf.Abs(rawIconPos.y) > canvasForIcons.y)
            {
                Vector2 iconPosNormalized = rawIconPos.normalized;
                float angle = Vector2.Angle(Vector2.right, iconPosNormalized);
                // The angle is unsigned from +x, so the absolute values give the ray's length to
                // the top or bottom edge and to the left or right edge. The shorter one is where
                // the ray first leaves the rectangle.
                float xDist = Mathf.Abs(canvasForIcons.y / Mathf.Cos((90 - angle) * Mathf.Deg2Rad));
                float yDist = Mathf.Abs(canvasForIcons.x / Mathf.Sin((90 - angle) * Mathf.Deg2Rad));
                rawIconPos = iconPosNormalized * Mathf.Min(xDist, yDist);
            }
        }
        // This snaps the final position to whole pixels.
        rawIconPos.x = Mathf.Round(rawIconPos.x);
        rawIconPos.y = Mathf.Round(rawIconPos.y);
        DrawIcon(rawIconPos, new Vector2(currIconSize, currIconSize));
    }

    public Vector2 EulerAngleToDirection(Vector3 eulerAngle, float degreesToPixels)
    {
        // Yaw goes to x and pitch is negated for y, because a positive Euler x rotation tilts the
        // view downward; targets above the sight line therefore get a positive y.
        Vector2 direction = new Vector2(eulerAngle.y, -eulerAngle.x);

        direction.x = Mathf.Repeat(direction.x, 360.0f);
        direction.y = Mathf.Repeat(direction.y, 360.0f);

        // This folds 0–360 into -180..180 so small left or downward offsets stay small: a yaw of
        // 355 becomes -5 degrees.
        if (direction.x > 180.0f)
        {
            direction.x -= 360.0f;
        }
        if (direction.y > 180.0f)
        {
            direction.y -= 360.0f;
        }
        direction.x *= degreesToPixels;
        direction.y *= degreesToPixels;

        return direction;
    }

    public float VerticalToHorizontalFOV(float verticalFOV, float aspect)
    {
        // For example, 60 degrees vertical at aspect 16/9 gives tan(30°)·1.778 ≈ 1.026 and atan ≈
        // 45.7°, so about 91.5 degrees horizontal.
        float verticalHalfAngle = (verticalFOV / 2.0f) * Mathf.Deg2Rad;
        float horizontalHalfsideLength = Mathf.Tan(verticalHalfAngle) * aspect;

        return Mathf.Atan(horizontalHalfsideLength) * 2.0f * Mathf.Rad2Deg;
    }

}
