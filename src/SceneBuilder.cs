/*
 * Builds and removes the scene objects of a maze view at runtime. Flat meshes (quads, right
 * triangles and a 16-point ring) are generated in code and wrapped in GameObjects with a
 * MeshRenderer, an optional BoxCollider, and either a flat colour or a texture loaded from image
 * bytes supplied by TORRORIO. Higher-level helpers place these shapes at positions taken from
 * Init: blocks, borders, fire, fractals, the maze index and the pictogram near the camera. Images
 * added through AddImage or AddImageLink are also registered under their name in the private
 * CLstGO list, which FindGO, DestroyGO and the Destroy* helpers search. The shader fields and
 * resourceCache are static state read by the creation paths, and audio clips built from sample
 * arrays are kept in Init.CLstAudioClip for PlayAudioClip.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneBuilder : MonoBehaviour
{
	// Переменные
	public static	Shader	shaderSelfIllumin_Diffuse;	// Материал для Triangle, Plane, Hex + color
	/// <summary>
	/// Both shader fields start unset. CreatePiko and AddOut build their materials from the Diffuse
	/// one, while CreatePanel, AddImage, AddImageLink, AddBlock and AddPortal use the VertexLit
	/// one, so each needs a value before those calls run.
	/// </summary>
	public static	Shader	shaderSelfIllumin_VertexLit;// Материал для image
	/// <summary>
	/// These ten references are filled only by CreatePiko and stay null until it runs. Each later
	/// CreatePiko call points them at a fresh set of objects.
	/// </summary>
	public static GameObject goUp1 = null;
	public static GameObject goUp2 = null;
	public static GameObject goDown1 = null;
	public static GameObject goDown2 = null;
	public static GameObject goLeft1 = null;
	public static GameObject goLeft2 = null;
	public static GameObject goRight1 = null;
	public static GameObject goRight2 = null;
	public static GameObject goPikoI = null;
	public static GameObject goPikoD = null;
	// Цвета 32-бита {0, 0, 255, 255} = Синий
	public static Color32 ColorBlue = new Color32(0, 0, 255, 255);
	public static Color32 ColorDarkBlue = new Color32(17, 17, 137, 255);
	// DarkCyan = {0, 139, 139, 255}
	public static Color32 ColorDarkCyan = new Color32(0, 139, 139, 255);
	/// <summary>
	/// Compares only r, g and b, so alpha is ignored: (0, 139, 139, 0) also matches. The other
	/// IsColor* helpers below follow the same rule.
	/// </summary>
	public static bool	IsColorDarkCyan(Color32 color)
	{
		if (color.r == 0 && color.g == 139 && color.b == 139)
			return true;
		return false;
	}
	// Cloud = {250, 246, 237, 255}
	public static Color32 ColorCloud = new Color32(250, 246, 237, 255);
	public static bool	IsColorCloud(Color32 color)
	{
		if (color.r == 250 && color.g == 246 && color.b == 237)
			return true;
		return false;
	}
	// Red = {255, 0, 0, 255}
	public static Color32 ColorRed = new Color32(255, 0, 0, 255);
	// Click = 61, 180, 255
	public static Color32 ColorClick = new Color32(61, 180, 255, 255);
	/// <summary>
	/// Matches ColorClick, the colour AddPortal gives the portal plane.
	/// </summary>
	public static bool	IsColorClick(Color32 color)
	{
		if (color.r == 61 && color.g == 180 && color.b == 255)
			return true;
		return false;
	}
	// LightYellow = 255, 255, 224
	public static Color32 ColorLightYellow = new Color32(255, 255, 224, 255);
	public static bool	IsColorLightYellow(Color32 color)
	{
		if (color.r == 255 && color.g == 255 && color.b == 224)
			return true;
		return false;
	}
	// Gainsboro = 220, 220, 220
	public static Color32 ColorGainsboro = new Color32(220, 220, 220, 255);
	public static bool	IsColorGainsboro(Color32 color)
	{
		if (color.r == 220 && color.g == 220 && color.b == 220)
			return true;
		return false;
	}
	public static Color32 ColorDarkViolet = new Color32(148, 0, 211, 255);
	/// <summary>
	/// Matches ColorBlue, the colour AddOut gives the exit plane.
	/// </summary>
	public static bool	IsColorBlue(Color32 color)
	{
		if (color.r == 0 && color.g == 0 && color.b == 255)
			return true;
		return false;
	}
	/// <summary>
	/// Creates a GameObject whose TextMesh draws the text in the built-in Arial font. Position and
	/// localScale are set on the transform before the TextMesh is added.
	/// </summary>
	public static GameObject CreateText3D(string name, string text, Color32 color, int fontSize, Vector3 position, Vector3 scale, bool fCollider, bool fStatic)
	{
		GameObject go = new GameObject(name);
		Transform transformText = go.transform;
		transformText.position = position;
		transformText.localScale = scale;
		TextMesh textMesh = go.AddComponent<TextMesh>();
		textMesh.text = text;
		textMesh.color = color;
		textMesh.fontSize = fontSize;
		textMesh.fontStyle = FontStyle.Normal;
		textMesh.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
		// A TextMesh made from script draws with its font's material only once the renderer has it.
		go.GetComponent<MeshRenderer>().material = textMesh.font.material;
		// Only the depth of the new collider is overwritten. Its x and y stay at whatever size the
		// collider starts with, and z becomes 0.1, making it a thin slab.
		if (fCollider)
		{
			BoxCollider m_Collider = go.AddComponent<BoxCollider>();
			Vector3 v = m_Collider.size;
			v.z = 0.1f;
			m_Collider.size = v;
		}
		// Set last, after all components are attached, from the caller's flag.
		go.isStatic = fStatic;
		return go;
	}
	// Пикограмма
	public static void CreatePiko()
	{
		float m_width = 1f;
		float m_height = 1f;
		// Bar width in local units: the mesh spans x from -0.5 to -0.47 and y from -0.5 to 0.5, so
		// it sits off the pivot.
		float CUBE_THICKNESS = 0.03f;
		float m_thick = 0.1f;
		// Anchors derive from the camera position. With the camera at (0, 0, -10): up1 = (0.07,
		// -0.13, -9.5), down1 = (0.07, -0.23, -9.5), right1 = (0.12, -0.18, -9.5), left1 = (0.02,
		// -0.18, -9.5), i1 = (-0.05, -0.23, -9.5) and d1 = (-0.12, -0.23, -9.5).
		float L = Init.cameraGO.transform.position.x;
		float T = Init.cameraGO.transform.position.y - 0.18f;
		float z = Init.cameraGO.transform.position.z + 0.5f;
		// The same scale is applied to every piece, so the unit-high bar becomes 0.06 world units
		// tall and 0.0018 wide.
		Vector3 vSize = new Vector3(0.06f, 0.06f, 0.1f);
		Vector3 up1 = new Vector3(L + 0.07f, T + 0.05f, z);
		Vector3 down1 = new Vector3(L + 0.07f, T - 0.05f, z);
		Vector3 right1 = new Vector3(L + 0.07f + 0.05f, T, z);
		Vector3 left1 = new Vector3(L + 0.07f - 0.05f, T, z);
		Vector3 i1 = new Vector3(L - 0.05f, T - 0.05f, z);
		Vector3 d1 = new Vector3(L - 0.12f, T - 0.05f, z);
		
		// Triangle
		float width = 0.5f;
		float height = 0.5f;
		
		// Vertex z is never assigned, so every vertex keeps the default 0 and the mesh lies flat
		// in its local xy plane.
		Vector3[] aVertex = new Vector3[4];
		Vector2[] aUv = new Vector2[4];
		int[] aTri = new int[6];

		const float z0f = 0.0f;
		const float z1f = 1.0f;
		float x0 = -width;
		float y0 = -height;
		float x1 = -width + CUBE_THICKNESS;
		float y1 = +height;
		
		aVertex[0].x = x0; aVertex[0].y = y0;
		aVertex[1].x = x1; aVertex[1].y = y0;
		aVertex[2].x = x0; aVertex[2].y = y1;
		aVertex[3].x = x1; aVertex[3].y = y1;
		
		aUv[0].x = z0f; aUv[0].y = z0f;
		aUv[1].x = z1f; aUv[1].y = z0f;
		aUv[2].x = z0f; aUv[2].y = z1f;
		aUv[3].x = z1f; aUv[3].y = z1f;

		// Both triangles wind clockwise when seen from negative z, which Unity treats as the front
		// face. The bar is therefore visible to a camera looking along +z.
		aTri[0] = 0x03; aTri[1] = 0x01; aTri[2] = 0x02;
		aTri[3] = 0x02; aTri[4] = 0x01; aTri[5] = 0x00;

		Mesh mesh = new Mesh();
		mesh.vertices = aVertex;
		mesh.uv = aUv;
		mesh.triangles = aTri;
		// Normals are computed after the triangles are assigned, so they follow that winding and
		// point toward -z.
		mesh.RecalculateNormals();
		
		// Up1
		goUp1 = new GameObject("pikoUp");
		Transform trUp1 = goUp1.GetComponent<Transform>();
		trUp1.position = up1;
		trUp1.localScale = vSize;
		// Rotates about local z around the pivot. Because the bar is offset 0.5 from the pivot,
		// the rotation swings it around the anchor point instead of spinning it in place.
		trUp1.Rotate(new Vector3(0, 0, -45));
		
		goUp1.isStatic = true;
		// The collider is 1 × 1 × 0.1 in local units, scaled to 0.06 × 0.06 × 0.006. It covers a
		// square around the anchor that is much larger than the thin bar itself.
		goUp1.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		// sharedMesh means all ten objects use this one Mesh instance, so editing it changes every
		// piece.
		goUp1.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererUp1 = goUp1.AddComponent<MeshRenderer>();
		// Each object gets its own Material instance, so recolouring one piece leaves the others
		// unchanged.
		mesh_rendererUp1.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererUp1.material.color = ColorDarkCyan;

		// Up2
		goUp2 = new GameObject("pikoUp");
		Transform trUp2 = goUp2.GetComponent<Transform>();
		trUp2.position = up1;
		trUp2.localScale = vSize;
		trUp2.Rotate(new Vector3(0, 0, -135));
		
		goUp2.isStatic = true;
		goUp2.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goUp2.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererUp2 = goUp2.AddComponent<MeshRenderer>();
		mesh_rendererUp2.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererUp2.material.color = ColorDarkCyan;

		// Down1
		goDown1 = new GameObject("pikoDown");
		Transform trDown1 = goDown1.GetComponent<Transform>();
		trDown1.position = down1;
		trDown1.localScale = vSize;
		trDown1.Rotate(new Vector3(0, 0, 135));
		
		goDown1.isStatic = true;
		goDown1.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goDown1.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererDown1 = goDown1.AddComponent<MeshRenderer>();
		mesh_rendererDown1.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererDown1.material.color = ColorDarkCyan;

		// Down2
		goDown2 = new GameObject("pikoDown");
		Transform trDown2 = goDown2.GetComponent<Transform>();
		trDown2.position = down1;
		trDown2.localScale = vSize;
		trDown2.Rotate(new Vector3(0, 0, 45));
		
		goDown2.isStatic = true;
		goDown2.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goDown2.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererDown2 = goDown2.AddComponent<MeshRenderer>();
		mesh_rendererDown2.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererDown2.material.color = ColorDarkCyan;

		// Left1
		goLeft1 = new GameObject("pikoLeft");
		Transform trLeft1 = goLeft1.GetComponent<Transform>();
		trLeft1.position = left1;
		trLeft1.localScale = vSize;
		trLeft1.Rotate(new Vector3(0, 0, -45));
		
		goLeft1.isStatic = true;
		goLeft1.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goLeft1.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererLeft1 = goLeft1.AddComponent<MeshRenderer>();
		mesh_rendererLeft1.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererLeft1.material.color = ColorDarkCyan;

		// Left2
		goLeft2 = new GameObject("pikoLeft");
		Transform trLeft2 = goLeft2.GetComponent<Transform>();
		trLeft2.position = left1;
		trLeft2.localScale = vSize;
		trLeft2.Rotate(new Vector3(0, 0, 45));
		
		goLeft2.isStatic = true;
		goLeft2.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goLeft2.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererLeft2 = goLeft2.AddComponent<MeshRenderer>();
		mesh_rendererLeft2.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererLeft2.material.color = ColorDarkCyan;

		// Right1
		goRight1 = new GameObject("pikoRight");
		Transform trRight1 = goRight1.GetComponent<Transform>();
		trRight1.position = right1;
		trRight1.localScale = vSize;
		trRight1.Rotate(new Vector3(0, 0, 135));

		goRight1.isStatic = true;
		goRight1.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goRight1.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererRight1 = goRight1.AddComponent<MeshRenderer>();
		mesh_rendererRight1.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererRight1.material.color = ColorDarkCyan;

		// Right2
		goRight2 = new GameObject("pikoRight");
		Transform trRight2 = goRight2.GetComponent<Transform>();
		trRight2.position = right1;
		trRight2.localScale = vSize;
		trRight2.Rotate(new Vector3(0, 0, -135));
		
		goRight2.isStatic = true;
		goRight2.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goRight2.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererRight2 = goRight2.AddComponent<MeshRenderer>();
		mesh_rendererRight2.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererRight2.material.color = ColorDarkCyan;

		// I
		goPikoI = new GameObject("pikoI");
		Transform trI = goPikoI.GetComponent<Transform>();
		trI.position = i1;
		trI.localScale = vSize;
		trI.Rotate(new Vector3(0, 0, 90));
		
		goPikoI.isStatic = true;
		goPikoI.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goPikoI.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererI = goPikoI.AddComponent<MeshRenderer>();
		mesh_rendererI.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererI.material.color = ColorDarkCyan;

		// D
		goPikoD = new GameObject("pikoD");
		Transform trD = goPikoD.GetComponent<Transform>();
		trD.position = d1;
		trD.localScale = vSize;
		trD.Rotate(new Vector3(0, 0, 90));
		
		goPikoD.isStatic = true;
		goPikoD.AddComponent<BoxCollider>().size = new Vector3(m_width, m_height, m_thick);
		goPikoD.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_rendererD = goPikoD.AddComponent<MeshRenderer>();
		mesh_rendererD.material = new Material(shaderSelfIllumin_Diffuse);
		mesh_rendererD.material.color = ColorDarkCyan;
	}

	/// <summary>
	/// Same construction as the colour overload of CreatePlane, but with the VertexLit shader and
	/// ColorCloud fixed.
	/// </summary>
	public static GameObject CreatePanel(string name, float width, float height, Vector3 position, bool fCollider, bool fStatic)
	{
		// The z scale of 0.1 does not change the flat mesh. It only thins the collider: a depth of
		// 1 becomes 0.1 in world units.
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryPlane(width, height);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shaderSelfIllumin_VertexLit);
		mesh_renderer.material.color = ColorCloud;
		return go;
	}
	/// <summary>
	/// Quad filled with a single colour through a new material built from the given shader.
	/// </summary>
	public static GameObject CreatePlane(string name, Color32 color, Shader shader, float width, float height, Vector3 position, bool fCollider, bool fStatic)
	{
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryPlane(width, height);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shader);
		mesh_renderer.material.color = color;
		return go;
	}
	/// <summary>
	/// Quad textured from image bytes. Which source supplies the bytes depends on the image name.
	/// </summary>
	public static GameObject CreatePlane(string name, string nameImage, Shader shader, float width, float height, Vector3 position, bool fCollider, bool fStatic)
	{
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryPlane(width, height);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shader);
		// Starts as a 0×0 texture; LoadImage replaces both its size and its pixels with those of
		// the decoded image.
		Texture2D texture = new Texture2D(0, 0);
		// The prefix is detected anywhere in the name, and Replace removes every occurrence. For
		// example, "Gtk:arrow" is looked up as "arrow" through GetImageGtk. Any other name goes to
		// GetImageRCC together with resourceCache.
		if (nameImage.Contains("Gtk:"))
			texture.LoadImage(TORRORIO.GetImageGtk(nameImage.Replace("Gtk:", "")));
		else
			texture.LoadImage(TORRORIO.GetImageRCC(nameImage, resourceCache));
		mesh_renderer.material.mainTexture = texture;
		return go;
	}
	/// <summary>
	/// Builds a quad centred on the origin. For width 2 and height 1 the corners are (-1, -0.5),
	/// (1, -0.5), (-1, 0.5) and (1, 0.5). The UVs span 0..1, so one copy of the texture is
	/// stretched over the whole quad.
	/// </summary>
	private static Mesh GeometryPlane(float width, float height)
	{
		float halfWidth = 0.5f * width;
		float halfHeight = 0.5f * height;

		Vector3[] aVertex = new Vector3[4];
		Vector2[] aUv = new Vector2[4];
		int[] aTri = new int[6];

		aVertex[0].x = -halfWidth; aVertex[0].y = -halfHeight;
		aVertex[1].x = aVertex[0].x + width; aVertex[1].y = aVertex[0].y;
		aVertex[2].x = aVertex[0].x; aVertex[2].y = aVertex[0].y + height;
		aVertex[3].x = aVertex[0].x + width; aVertex[3].y = aVertex[0].y + height;

		aUv[0].x = 0f; aUv[0].y = 0f;
		aUv[1].x = 1f; aUv[1].y = 0f;
		aUv[2].x = 0f; aUv[2].y = 1f;
		aUv[3].x = 1f; aUv[3].y = 1f;

		aTri[0] = 0x03; aTri[1] = 0x01; aTri[2] = 0x02;
		aTri[3] = 0x02; aTri[4] = 0x01; aTri[5] = 0x00;

		Mesh mesh = new Mesh();
		mesh.vertices = aVertex;
		mesh.uv = aUv;
		mesh.triangles = aTri;
		mesh.RecalculateNormals();

		return mesh;
	}
	/// <summary>
	/// Same as the colour CreatePlane, except that the collider spans the whole bounding rectangle,
	/// including the half the triangle leaves empty.
	/// </summary>
	public static GameObject CreateTriangle(string name, Color32 color, Shader shader, float width, float height, Vector3 position, bool fCollider, bool fStatic)
	{
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryTriangle(width, height);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shader);
		mesh_renderer.material.color = color;
		return go;
	}
	public static GameObject CreateTriangle(string name, string nameImage, Shader shader, float width, float height, Vector3 position, bool fCollider, bool fStatic)
	{
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryTriangle(width, height);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shader);
		Texture2D texture = new Texture2D(0, 0);
		if (nameImage.Contains("Gtk:"))
			texture.LoadImage(TORRORIO.GetImageGtk(nameImage.Replace("Gtk:", "")));
		else
			texture.LoadImage(TORRORIO.GetImageRCC(nameImage, resourceCache));
		mesh_renderer.material.mainTexture = texture;
		return go;
	}
	/// <summary>
	/// Builds a right triangle with its corners at bottom-left, bottom-right and top-right, so the
	/// right angle sits at bottom-right. The index order 2, 1, 0 is clockwise from -z, which gives
	/// it the same front face as the quads.
	/// </summary>
	private static Mesh GeometryTriangle(float width, float height)
	{
		float halfWidth = 0.5f * width;
		float halfHeight = 0.5f * height;

		Vector3[] aVertex = new Vector3[3];
		Vector2[] aUv = new Vector2[3];
		int[] aTri = new int[3];

		aVertex[0].x = -halfWidth; aVertex[0].y = -halfHeight;
		aVertex[1].x = -halfWidth + width; aVertex[1].y = -halfHeight;
		aVertex[2].x = -halfWidth + width; aVertex[2].y = -halfHeight + height;

		aUv[0].x = 0f; aUv[0].y = 0f;
		aUv[1].x = 1f; aUv[1].y = 0f;
		aUv[2].x = 1f; aUv[2].y = 1f;

		aTri[0] = 0x02; aTri[1] = 0x01; aTri[2] = 0x00;

		Mesh mesh = new Mesh();
		mesh.vertices = aVertex;
		mesh.uv = aUv;
		mesh.triangles = aTri;
		mesh.RecalculateNormals();

		return mesh;
	}
	/// <summary>
	/// The collider is a size × size square: the bounding box of the ring built by GeometryHex.
	/// </summary>
	public static GameObject CreateHex(string name, Color32 color, Shader shader, float size, Vector3 position, bool fCollider, bool fStatic)
	{
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryHex(size);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shader);
		mesh_renderer.material.color = color;
		return go;
	}
	public static GameObject CreateHex(string name, string nameImage, Shader shader, float size, Vector3 position, bool fCollider, bool fStatic)
	{
		Vector3 m_size = new Vector3(1f, 1f, 0.1f);
		Mesh mesh = GeometryHex(size);
		GameObject go = new GameObject(name);
		go.isStatic = fStatic;
		if (fCollider)
			go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1f);
		Transform tr = go.GetComponent<Transform>();
		tr.position = position;
		tr.localScale = m_size;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
		mesh_renderer.material = new Material(shader);
		Texture2D texture = new Texture2D(0, 0);
		if (nameImage.Contains("Gtk:"))
			texture.LoadImage(TORRORIO.GetImageGtk(nameImage.Replace("Gtk:", "")));
		else
			texture.LoadImage(TORRORIO.GetImageRCC(nameImage, resourceCache));
		mesh_renderer.material.mainTexture = texture;
		return go;
	}
	/// <summary>
	/// Lays out 16 vertices in a ring of radius halfSize. Each point's distance from the centre is
	/// within about 1% of halfSize. For size 2, vertex 2 is at (-0.7, -0.7).
	/// </summary>
	private static Mesh GeometryHex(float size)
	{
		float halfSize = 0.5f * size;
		Vector3[] aVertex = new Vector3[16];
		Vector2[] aUv = new Vector2[16];
		int[] aTri = new int[48];

		// The order runs counterclockwise in an x-right, y-up view: vertex 0 is leftmost, 4 is at
		// the bottom, 8 on the right and 12 at the top, with three points between each pair.
		aVertex[0].x = -halfSize; aVertex[0].y = 0f * size;
		aVertex[1].x = -halfSize * 0.93f; aVertex[1].y = -halfSize * 0.375f;
		aVertex[2].x = -halfSize * 0.70f; aVertex[2].y = -halfSize * 0.70f;
		aVertex[3].x = -halfSize * 0.375f; aVertex[3].y = -halfSize * 0.93f;
		aVertex[4].x = 0; aVertex[4].y = -halfSize;
		aVertex[5].x = halfSize * 0.375f; aVertex[5].y = -halfSize * 0.93f;
		aVertex[6].x = halfSize * 0.70f; aVertex[6].y = -halfSize * 0.70f;
		aVertex[7].x = halfSize * 0.93f; aVertex[7].y = -halfSize * 0.375f;
		aVertex[8].x = halfSize; aVertex[8].y = 0f;
		aVertex[9].x = halfSize * 0.93f; aVertex[9].y = halfSize * 0.375f;
		aVertex[10].x = halfSize * 0.70f; aVertex[10].y = halfSize * 0.70f;
		aVertex[11].x = halfSize * 0.375f; aVertex[11].y = halfSize * 0.93f;
		aVertex[12].x = 0; aVertex[12].y = halfSize;
		aVertex[13].x = -halfSize * 0.375f; aVertex[13].y = halfSize * 0.93f;
		aVertex[14].x = -halfSize * 0.70f; aVertex[14].y = halfSize * 0.70f;
		aVertex[15].x = -halfSize * 0.93f; aVertex[15].y = halfSize * 0.375f;

		// The UVs repeat the vertex x and y values, so they range from -halfSize to halfSize
		// rather than 0..1.
		aUv[0].x = -halfSize; aUv[0].y = 0f;
		aUv[1].x = -halfSize * 0.93f; aUv[1].y = -halfSize * 0.375f;
		aUv[2].x = -halfSize * 0.70f; aUv[2].y = -halfSize * 0.70f;
		aUv[3].x = -halfSize * 0.375f; aUv[3].y = -halfSize * 0.93f;
		aUv[4].x = 0; aUv[4].y = -halfSize;
		aUv[5].x = halfSize * 0.375f; aUv[5].y = -halfSize * 0.93f;
		aUv[6].x = halfSize * 0.70f; aUv[6].y = -halfSize * 0.70f;
		aUv[7].x = halfSize * 0.93f; aUv[7].y = -halfSize * 0.375f;
		aUv[8].x = halfSize; aUv[8].y = 0f;
		aUv[9].x = halfSize * 0.93f; aUv[9].y = halfSize * 0.375f;
		aUv[10].x = halfSize * 0.70f; aUv[10].y = halfSize * 0.70f;
		aUv[11].x = halfSize * 0.375f; aUv[11].y = halfSize * 0.93f;
		aUv[12].x = 0; aUv[12].y = halfSize;
		aUv[13].x = -halfSize * 0.375f; aUv[13].y = halfSize * 0.93f;
		aUv[14].x = -halfSize * 0.70f; aUv[14].y = halfSize * 0.70f;
		aUv[15].x = -halfSize * 0.93f; aUv[15].y = halfSize * 0.375f;

		aTri[0] = 0x03; aTri[1] = 0x01; aTri[2] = 0x02;
		aTri[3] = 0x02; aTri[4] = 0x01; aTri[5] = 0x00;
		aTri[6] = 0x00; aTri[7] = 0x00; aTri[8] = 0x00;
		aTri[9] = 0x00; aTri[10] = 0x00; aTri[11] = 0x00;
		aTri[12] = 0x00; aTri[13] = 0x00; aTri[14] = 0x00;
		aTri[15] = 0x00;

		aTri[0] = 0x03; aTri[1] = 0x01; aTri[2] = 0x02;
		aTri[3] = 0x02; aTri[4] = 0x01; aTri[5] = 0x00;
		aTri[6] = 0x00; aTri[7] = 0x00; aTri[8] = 0x00;
		aTri[9] = 0x00; aTri[10] = 0x00; aTri[11] = 0x00;
		aTri[12] = 0x00; aTri[13] = 0x00; aTri[14] = 0x00;
		aTri[15] = 0x00;

		aTri[0] = 0x03; aTri[1] = 0x01; aTri[2] = 0x02;
		aTri[3] = 0x02; aTri[4] = 0x01; aTri[5] = 0x00;
		aTri[6] = 0x00; aTri[7] = 0x00; aTri[8] = 0x00;
		aTri[9] = 0x00; aTri[10] = 0x00; aTri[11] = 0x00;
		aTri[12] = 0x00; aTri[13] = 0x00; aTri[14] = 0x00;
		aTri[15] = 0x00;

		Mesh mesh = new Mesh();
		mesh.vertices = aVertex;
		mesh.uv = aUv;
		mesh.triangles = aTri;
		mesh.RecalculateNormals();

		return mesh;
	}
	/// <summary>
	/// The image is static and has no collider. It is registered in CLstGO under the given name,
	/// and the Destroy* helpers later remove its entry from CLstGO.LstC by matching its Link.
	/// </summary>
	public static GameObject AddImage(string name, string nameImage, float width, float height, Vector3 position)
	{
		GameObject go = CreatePlane(name, nameImage, shaderSelfIllumin_VertexLit, width, height, position, false, true);
		CLstGO.Child = new TORRORIO.TreeNode { text = name, Kind = "GO", Link = go };
		return go;
	}
	/// <summary>
	/// Same as AddImage, but with a collider so the image can be hit, and with the link string
	/// stored in Label2 of the registered node. It does not return the object.
	/// </summary>
	public static void AddImageLink(string name, string nameImage, float width, float height, Vector3 position, string link)
	{
		GameObject go = CreatePlane(name, nameImage, shaderSelfIllumin_VertexLit, width, height, position, true, true);
		CLstGO.Child = new TORRORIO.TreeNode { text = name, Kind = "GO", Link = go, Label2 = link };
	}
	/// <summary>
	/// Shrinks the panel by 0.3 in each dimension and shifts its centre. For width 10 and height 8
	/// at (0, 0, 5), the panel is 9.7 × 7.7, centred at (4.55, 3.55, 5.01), which is 0.01 further
	/// along +z.
	/// </summary>
	public static GameObject AddLayer(string name, float width, float height, float x, float y, float z)
	{
		return CreatePanel(name, width - 0.3f, height - 0.3f, new Vector3(x + width / 2 - 0.45f, y + height / 2 - 0.45f, z + 0.01f), false, true);
	}
	/// <summary>
	/// The name uses coordinates rounded to whole numbers, so x = 3.6, y = 2 and z = 0 give
	/// "block_4_2_0". Blocks are never registered in CLstGO, so FindGO and DestroyGO cannot reach
	/// them.
	/// </summary>
	public static void AddBlock(float x, float y, float z)
	{
		CreatePlane("block_" + x.ToString("f0") + "_" + y.ToString("f0") + "_" + z.ToString("f0"), Init.nameBlock, shaderSelfIllumin_VertexLit, Init.widthBlock, Init.heightBlock, new Vector3(x, y, z), false, true);

	}
	// Форма - Рамка
	public static void Border(float width, float height, float x, float y, float z)
	{
		// Top
		int iy = 0;
		// width and height count 1-unit cells. For width 4 and height 3 at (0, 0), the top row is
		// placed at y = 0 and the bottom row at y = 2. The side columns only fill y = 1, so no
		// corner is placed twice: 4 + 4 + 1 + 1 = 10 blocks. When height is 1, the bottom loop
		// reuses iy = 0 and lays a second set of blocks over the top row.
		for (int ix = 0; ix < width; ix++)
			AddBlock(x + ix * 1f, y + iy * 1f, z);
		// Bottom
		iy = (int)(height - 1);
		for (int ix = 0; ix < width; ix++)
			AddBlock(x + ix * 1f, y + iy * 1f, z);
		// Left
		int ix0 = 0;
		for (int iy1 = 1; iy1 < height - 1; iy1++)
			AddBlock(x + ix0 * 1f, y + iy1 * 1f, z);
		// Right
		ix0 = (int)(width - 1);
		for (int iy1 = 1; iy1 < height - 1; iy1++)
			AddBlock(x + ix0 * 1f, y + iy1 * 1f, z);
	}
	/// <summary>
	/// Places a 0.85-square exit plane in ColorBlue with the Diffuse shader, named after the maze
	/// with "Out" appended.
	/// </summary>
	public static void AddOut(string nameMaze, Vector3 positionOut)
	{
		CreatePlane(nameMaze + "Out", ColorBlue, shaderSelfIllumin_Diffuse, 0.85f, 0.85f, positionOut, false, true);
	}
	/// <summary>
	/// Places a 0.85-square plane in ColorClick with the VertexLit shader, named after the maze
	/// with "Portal" appended.
	/// </summary>
	public static void AddPortal(string nameMaze, Vector3 positionPortal)
	{
		CreatePlane(nameMaze + "Portal", ColorClick, shaderSelfIllumin_VertexLit, 0.85f, 0.85f, positionPortal, false, true);
	}
	/// <summary>
	/// Keeps the image in Init.NisGO; DestroyNis acts only on the object currently held there.
	/// </summary>
	public static void AddNis(Vector3 positionNis)
	{
		Init.NisGO = AddImage("imageNis", Init.nameNis, Init.widthNis, Init.heightNis, positionNis);
	}
	/// <summary>
	/// Destroy removes the object at the end of the frame, but the list entry and the reference are
	/// cleared right away. The cast to object makes the match a plain reference comparison.
	/// </summary>
	public static void DestroyNis()
	{
		Destroy(Init.NisGO);
		CLstGO.LstC.RemoveAll(acGO => acGO.Link == (object)Init.NisGO);
		Init.NisGO = null;
	}
	/// <summary>
	/// Besides the image, this records the fire's cell through Init.ToYX, clears stageFire, stamps
	/// dtFireExist with the local time and resets the attention flag. DestroyFire clears only the
	/// object, the list entry and yxFire.
	/// </summary>
	public static void AddFire(Vector3 positionFire)
	{
		Init.FireGO = AddImage("imageFire", Init.nameFire, Init.sizeFire, Init.sizeFire, positionFire);
		Init.yxFire = Init.ToYX(positionFire.x, positionFire.y);
		Init.stageFire = null;
		Init.dtFireExist = System.DateTime.Now;
		Init.fFireExistAttention = false;
	}
	public static void DestroyFire()
	{
		Destroy(Init.FireGO);
		CLstGO.LstC.RemoveAll(acGO => acGO.Link == (object)Init.FireGO);
		Init.FireGO = null;
		Init.yxFire = null;
	}
	/// <summary>
	/// positionFire is a struct copy, so the 0.01 shift toward -z affects only these two images.
	/// One image is sizeFire wide and sizeFireEx tall, and the other swaps the two sizes, so they
	/// overlap as a cross.
	/// </summary>
	public static void AddFireEx(Vector3 positionFire)
	{
		positionFire.z -= 0.01f;
		Init.FireGOEx1 = AddImage("imageFireEx1", Init.nameFire, Init.sizeFire, Init.sizeFireEx, positionFire);
		Init.FireGOEx2 = AddImage("imageFireEx2", Init.nameFire, Init.sizeFireEx, Init.sizeFire, positionFire);
	}
	/// <summary>
	/// Removes both extra images and their CLstGO entries in one pass.
	/// </summary>
	public static void DestroyFireEx()
	{
		Destroy(Init.FireGOEx1);
		Destroy(Init.FireGOEx2);
		CLstGO.LstC.RemoveAll(acGO => acGO.Link == (object)Init.FireGOEx1 || acGO.Link == (object)Init.FireGOEx2);
		Init.FireGOEx1 = null;
		Init.FireGOEx2 = null;
	}
	/// <summary>
	/// Names the image with a fresh key from GetKey and records it twice: with maze, kind and cell
	/// data in CLstMazeFr, and with a rotation value in CLstRotate. Both records carry the key in
	/// Key2.
	/// </summary>
	public static void AddFr(string nameMaze, int nFr, Vector3 positionFr)
	{
		// Theme acts as a counter. It is read here and written back as n + 1 at the end, even when
		// nFr is not 0, 1 or 2 and nothing is created.
		int n = System.Convert.ToInt32(Init.CLstMazeFr.Theme);
		string key = TORRORIO.TreeNode.GetKey();
		if (nFr == 0)
		{
			GameObject go = AddImage(key, Init.LstNameFr[nFr], Init.widthFr, Init.heightFr, positionFr);
			Init.CLstMazeFr.Child = new TORRORIO.TreeNode { text = nameMaze, Kind = "Fractal", Theme = nFr.ToString(), Label2 = Init.ToYX(go.transform.position), Key2 = key, Link = go };
			// Convert.ToString uses the current culture, so -1.5f in the third branch becomes
			// "-1,5" where the decimal separator is a comma. Any parser of this text must use the
			// same culture.
			Init.CLstRotate.Child = new TORRORIO.TreeNode { text = System.Convert.ToString(-1f), Key2 = key, Link = go };
		}
		else if (nFr == 1)
		{
			GameObject go = AddImage(key, Init.LstNameFr[nFr], Init.widthFr, Init.heightFr, positionFr);
			Init.CLstMazeFr.Child = new TORRORIO.TreeNode { text = nameMaze, Kind = "Fractal", Theme = nFr.ToString(), Label2 = Init.ToYX(go.transform.position), Key2 = key, Link = go };
			Init.CLstRotate.Child = new TORRORIO.TreeNode { text = System.Convert.ToString(1f), Key2 = key, Link = go };
		}
		else if (nFr == 2)
		{
			GameObject go = AddImage(key, Init.LstNameFr[nFr], Init.widthFr, Init.heightFr, positionFr);
			Init.CLstMazeFr.Child = new TORRORIO.TreeNode { text = nameMaze, Kind = "Fractal", Theme = nFr.ToString(), Label2 = Init.ToYX(go.transform.position), Key2 = key, Link = go };
			Init.CLstRotate.Child = new TORRORIO.TreeNode { text = System.Convert.ToString(-1.5f), Key2 = key, Link = go };
		}
		Init.CLstMazeFr.Theme = (n + 1).ToString();
	}
	/// <summary>
	/// Draws the maze background layer, places a block for each associated cell, then adds the exit
	/// and the portal.
	/// </summary>
	public static void IndexMaze(string nameMaze, float zMaze, Vector3 positionOut, Vector3 positionPortal)
	{
		AddLayer(nameMaze, Init.widthMaze, Init.heightMaze, Init.xMaze, Init.yMaze, zMaze);
		List<string> lstAss = TORRORIO.ContentAccess.GetLstAssociate(nameMaze, resourceCache);
		// The lookup must yield exactly one entry, shaped like "12x8" (columns × rows). A missing
		// 'x' makes the [1] index fail, and non-numeric parts make Convert.ToInt32 throw.
		if (lstAss.Count != 1)
			throw new System.Exception("Error Associate=" + nameMaze);
		int columns = System.Convert.ToInt32(lstAss[0].Split('x')[0]);// горизонтали
		int rows = System.Convert.ToInt32(lstAss[0].Split('x')[1]);// вертикали
		string nameMazeAss = nameMaze + "_ass";
		// Rows are scanned from the top (v = rows - 1) down to 0. Each cell key is the two-digit
		// row followed by the two-digit column: row 3, column 5 gives "0305". Indices of 100 or
		// more produce three digits. A matching cell gets a block at (xMaze + h, yMaze + v),
		// deltaZBlock nearer to -z than the layer.
		for (int v = rows - 1; v >= 0; v--)
			for (int h = 0; h < columns; h++)
				if (TORRORIO.ContentAccess.IsAssociate(nameMazeAss, v.ToString().PadLeft(2, '0') + h.ToString().PadLeft(2, '0'), resourceCache))
					AddBlock(Init.xMaze + h * 1f, v + Init.yMaze, zMaze - Init.deltaZBlock);
		AddOut(nameMaze, positionOut);
		AddPortal(nameMaze, positionPortal);
	}
	// AUDIO
	public static void AddAudioClip(string nameSound)
	{
		// The samples are treated as mono at 44100 Hz, so the clip length equals the array length:
		// 88200 samples play for 2 seconds. If the samples are null, nothing is registered, and
		// PlayAudioClip later finds no clip by that name.
		float[] m_data = TORRORIO.GetSoundRCC(nameSound, resourceCache);
		// Load 
		if (m_data != null)
		{
			AudioClip m_audioClip = AudioClip.Create(nameSound, m_data.Length, 1, 44100, false);
			m_audioClip.SetData(m_data, 0);
			Init.CLstAudioClip.Child = new TORRORIO.TreeNode { text = nameSound, Kind = "AudioClip", Link = m_audioClip };
		}
	}
	/// <summary>
	/// Plays the first registered clip whose name matches, through a temporary source placed at the
	/// position. If names repeat, the earliest registration wins; if none matches, nothing plays.
	/// </summary>
	public static void PlayAudioClip(string nameSound, Vector3 positionSound)
	{
		foreach (TORRORIO.TreeNode c in Init.CLstAudioClip.LstC)
			if (c.text == nameSound)
			{
				AudioSource.PlayClipAtPoint(c.Link as AudioClip, positionSound);
				break;
			}
	}
	/// <summary>
	/// Holds the named images that AddImage and AddImageLink register. FindGO, DestroyGO and the
	/// Destroy* helpers search its LstC.
	/// </summary>
	private	static	TORRORIO.TreeNode CLstGO 				= new TORRORIO.TreeNode { Kind = "LstGO" };// Список GameObject
	/// <summary>
	/// Passed to every TORRORIO lookup of images, sounds and maze associations made here.
	/// </summary>
	public static	TORRORIO.AssociateIndex resourceCache		= null;
	/// <summary>
	/// Linear search that returns the first node whose text matches, or null when none does.
	/// </summary>
	public static TORRORIO.TreeNode FindGO(string nameGO)
	{
		foreach (TORRORIO.TreeNode acGO in CLstGO.LstC)
			if (acGO.text == nameGO)
				return (acGO);
		return (null);
	}
	/// <summary>
	/// Destroys the first matching object and drops its entry. The Remove inside the foreach is
	/// followed at once by break, so the enumerator never advances after the list has changed. An
	/// entry whose Link is already null is removed without calling Destroy.
	/// </summary>
	public static void DestroyGO(string nameGO)
	{
		foreach (TORRORIO.TreeNode acGO in CLstGO.LstC)
			if (acGO.text == nameGO)
			{
				if (acGO.Link != null)
				{
					Destroy(acGO.Link as GameObject);
					acGO.Link = null;
				}
				CLstGO.LstC.Remove(acGO);
				break;
			}
	}
}
