/*
 * Builds a fixed table of GPU programs once from vertex and fragment source files in the "shaders"
 * folder and points each program's sampler uniforms at fixed texture units. It then picks, for
 * each model group, the program, textures and attribute flags that group needs, and writes that
 * program's uniforms before drawing. createShaders must run first and fill the static program
 * fields that every instance shares. makeReady then compares the group's mesh buffers, material
 * values and texture readiness with what it saw on its last call, and runs chooseShader only when
 * something relevant changed. setUniforms reads the result, along with the shared static
 * currentTime, transformUVMatrix and reflectMatrix, to upload matrices, lighting products and
 * material values to the chosen program.
 */
using System;
using rendering.platform;
using rendering.model;
using rendering;
using tools.platform;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace rendering.core {
  /// <summary>
  /// Holds the per-group shader choice in its public fields and the last-seen inputs in private
  /// fields. makeReady compares the stored values against the group passed in, so an instance is
  /// meant to follow one group, and feeding it a different group each call would trigger a new
  /// choice every time.
  /// </summary>
  class shaderSetup {

    // ------------------------------ Public Config Types And Constants ----------------------------- 

    public enum shaderRequest {
      /// <summary>
      /// A material stores one of these in shaderType. chooseShader maps each special value to its
      /// own program only when that request's precondition holds. normal, and any request whose
      /// precondition fails, falls through to the standard lit or unlit pick.
      /// </summary>
      normal,
      uiButton,
      /// <summary>
      /// Uses the same program as uiButton; setUniforms tells the two apart only through
      /// uni_highlighted.
      /// </summary>
      uiButtonHilite,
      uiRadialFade,
      /// <summary>
      /// Selects shader_cube_map instead of shader_transform_uv when the diffuse texture is a cube
      /// map; both read uvMatrix.
      /// </summary>
      transformUV,
      substitution,
      expansion,
      laser,
      plasma,
      /// <summary>
      /// Needs texture coordinates and shininess. It keeps lighting on, unlike the other animated
      /// effects.
      /// </summary>
      plasmaLight,
      explosion,
      fireball,
    };

    // ------------------------------- Public Class Variables --------------------------------------- 

    public static float     currentTime = 0;
    /// <summary>
    /// A 16-float 4x4 matrix uploaded as uvMatrix for the transformUV and cube-map programs. Being
    /// static, it holds whatever was last written before each setUniforms call, for all instances.
    /// </summary>
    public static float[]   transformUVMatrix = new float[16];
    /// <summary>
    /// Uploaded as cubeMatrix whenever useReflectMatrix is set, so every reflect, refract and
    /// expand-reflect program sees the same matrix.
    /// </summary>
    public static float[]   reflectMatrix = new float[16];
    /// <summary>
    /// Texture index of the shared reflection map. At -1, chooseShader never fetches a reflect
    /// texture, so no reflect or refract program can be chosen.
    /// </summary>
    public static int       reflectTextureIndex = -1;

    // ------------------------------- Program Interface -------------------------------------------- 

    public const int        textureSamplerDiffuse = 0;          // BIG DANGER!!! DO NOT CHANGE THESE !!!
    public const int        textureSamplerNormals = 1;
    public const int        textureSamplerSpecular = 2;         //  !!!   TOO MUCH CODE DEPENDS ON YOU   !!!
    public const int        textureSamplerShininess = 3;
    public const int        textureSamplerReflect = 4;

    /// <summary>
    /// The program chosen for the group. null makes the next makeReady call run chooseShader again.
    /// It also stays null when the group has no valid mesh or its material alpha is exactly 0, so
    /// such a group is re-evaluated on every call.
    /// </summary>
    public myShader         useShader;

    /// <summary>
    /// Textures the chosen program samples. Each one is null when the program does not use that
    /// map; they are cleared together whenever texture coordinates are off.
    /// </summary>
    public myTexture        textureReflect;
    public myTexture        textureDiffuse;
    public myTexture        textureNormals;
    public myTexture        textureSpecular;
    public myTexture        textureShininess;

    /// <summary>
    /// These flags tell setUniforms which uniform groups to write (normal matrix, lighting,
    /// specular, reflect matrix). chooseShader turns off any flag whose data the chosen program
    /// does not take.
    /// </summary>
    public bool             useNormals;
    public bool             useTexCoords;
    public bool             useLighting;
    public bool             useShininess;
    /// <summary>
    /// Set for material alpha other than 1, for a diffuse texture with alpha, and by the laser,
    /// explosion, fireball, plasma, plasmaLight and radial-fade requests.
    /// </summary>
    public bool             useBlending;
    public bool             useReflectMatrix;
    public bool             suppressDepth;
    /// <summary>
    /// Stays true unless a diffuse texture with alpha reports its own premultiplied setting.
    /// </summary>
    public bool             premultiplied;

    /// <summary>
    /// Starts with no program, so the first makeReady call always runs chooseShader whatever the
    /// previous values are.
    /// </summary>
    public shaderSetup() {
      useShader = null;
      textureReflect = null;
      textureDiffuse = null;
      textureNormals = null;
      textureSpecular = null;
      textureShininess = null;
      useNormals = false;
      useTexCoords = false;
      useLighting = false;
      useShininess = false;
      useBlending = false;
      suppressDepth = false;
      premultiplied = true;
      previousAlpha = 0.0f;
      previousReflect = 0.0f;
      previousMapAmbient = false;
      previousMapDiffuse = false;
      previousMapSpecular = false;
      previousMapShininess = false;
      previousMapNormals = false;
      previousTexCoords = false;
      previousNormals = false;
    }

    // ------------------------------ Private Class Variables --------------------------------------- 

    static myShader   shader_color = null;
    static myShader   shader_texture = null;
    static myShader   shader_color_texture = null;
    static myShader   shader_noMaps = null;
    static myShader   shader_noMaps_noSpec = null;
    static myShader   shader_diffuse = null;
    static myShader   shader_diffuse_noSpec = null;
    static myShader   shader_diffuse_normals = null;
    static myShader   shader_diffuse_normals_noSpec = null;
    static myShader   shader_diffuse_normals_spec = null;
    static myShader   shader_diffuse_normals_spec_shine = null;
    static myShader   shader_diffuse_spec = null;
    static myShader   shader_laser = null;
    static myShader   shader_explosion = null;
    static myShader   shader_fireball = null;
    static myShader   shader_plasma = null;
    static myShader   shader_plasma_noMaps = null;
    static myShader   shader_ui_icon = null;
    static myShader   shader_ui_radialFade = null;
    static myShader   shader_transform_uv = null;
    static myShader   shader_sub_color = null;
    static myShader   shader_sub_texture = null;
    static myShader   shader_expand_noMaps = null;
    static myShader   shader_expand_reflect_noMaps = null;
    static myShader   shader_cube_map = null;
    static myShader   shader_reflect_noMaps = null;
    static myShader   shader_reflect_diffuse = null;
    static myShader   shader_reflect_diffuse_normals = null;
    static myShader   shader_reflect_diffuse_normals_spec = null;
    static myShader   shader_reflect_diffuse_spec = null;
    static myShader   shader_reflect_plasma = null;
    static myShader   shader_refract_noMaps = null;
    static myShader   shader_refract_diffuse = null;
    static myShader   shader_refract_diffuse_normals = null;

    /// <summary>
    /// Scratch buffer with 3 floats per light, shared by all instances. setUniforms fills it with
    /// the diffuse products, uploads them, then overwrites it with the specular products.
    /// </summary>
    static float[]    lightShaderProduct = new float[lighting.shaderMaxLights*3];
    static float[]    lightShaderAmbient = new float[3];

    // ------------------------------ Private Object Variables -------------------------------------- 

    float   previousAlpha;
    /// <summary>
    /// With previousAlpha, these record what makeReady saw on its last call for this group. Only
    /// whether the inputs changed matters, not their actual values.
    /// </summary>
    float   previousReflect;
    float   previousRefract;
    bool    previousMapAmbient;
    bool    previousMapDiffuse;
    bool    previousMapSpecular;
    bool    previousMapShininess;
    bool    previousMapNormals;
    bool    previousTexCoords;
    bool    previousNormals;

    // ------------------------------ Static Functions ---------------------------------------------- 

    public static void createShaders() {
      // Must run before any instance can pick a dedicated program; until then every static program
      // field is null. classInit is called before any program is built.
      myShader.classInit();

       // Each program pairs the current vertex source with a fragment source. vertexTextFile is
       // reused by the following programs until it is reassigned, so moving a block changes which
       // vertex source a program gets.
       myFile vertexTextFile = new myFile("shaders", "vs-normal.txt");     vertexTextFile.loadTextFromFile();
       myFile fragmentTextFile = new myFile("shaders", "fs-laser-no_light.txt");   fragmentTextFile.loadTextFromFile();
      shader_laser = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-plain.txt");             vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_light-color.txt"); fragmentTextFile.loadTextFromFile();
      shader_color = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       // This texture-coordinate vertex source is shared by the texture, color-texture, explosion,
       // fireball, plasma and UI icon programs.
       vertexTextFile = new myFile("shaders", "vs-texcoord.txt");          vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_light-texture.txt");fragmentTextFile.loadTextFromFile();
      shader_texture = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-no_light-color-texture.txt"); fragmentTextFile.loadTextFromFile();
      shader_color_texture = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-explosion-no_light.txt");     fragmentTextFile.loadTextFromFile();
      shader_explosion = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-fireball-no_light.txt");      fragmentTextFile.loadTextFromFile();
      shader_fireball = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-plasma-no_light.txt");        fragmentTextFile.loadTextFromFile();
      shader_plasma = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-ui-no_light-texture.txt");    fragmentTextFile.loadTextFromFile();
      shader_ui_icon = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-ui-radial-fade.txt");           vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-ui-radial-fade.txt");         fragmentTextFile.loadTextFromFile();
      shader_ui_radialFade = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       // Both untextured lit programs use the same normal-only vertex source.
       vertexTextFile = new myFile("shaders", "vs-vertex-normal.txt");     vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_maps.txt");         fragmentTextFile.loadTextFromFile();
      shader_noMaps = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-no_maps-no_spec.txt"); fragmentTextFile.loadTextFromFile();
      shader_noMaps_noSpec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       // The diffuse family and shader_plasma_noMaps all share this normal-plus-texcoord vertex
       // source.
       vertexTextFile = new myFile("shaders", "vs-vertex-normal-texcoord.txt");   vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-diffuse.txt");                fragmentTextFile.loadTextFromFile();
      shader_diffuse = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-diffuse-no_spec.txt");        fragmentTextFile.loadTextFromFile();
      shader_diffuse_noSpec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-diffuse-normals.txt");        fragmentTextFile.loadTextFromFile();
      shader_diffuse_normals = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-diffuse-normals-no_spec.txt");fragmentTextFile.loadTextFromFile();
      shader_diffuse_normals_noSpec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-diffuse-normals-spec.txt");   fragmentTextFile.loadTextFromFile();
      shader_diffuse_normals_spec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-diffuse-normals-spec-shine.txt"); fragmentTextFile.loadTextFromFile();
      shader_diffuse_normals_spec_shine = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-diffuse-spec.txt");           fragmentTextFile.loadTextFromFile();
      shader_diffuse_spec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-plasma-no_maps.txt");         fragmentTextFile.loadTextFromFile();
      shader_plasma_noMaps = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       // Uses the same fragment source as shader_texture but a vertex source that applies
       // uvMatrix.
       vertexTextFile = new myFile("shaders", "vs-uv_matrix.txt");                vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_light-texture.txt");       fragmentTextFile.loadTextFromFile();
      shader_transform_uv = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-substitution-plain.txt");       vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_light-color.txt");         fragmentTextFile.loadTextFromFile();
      shader_sub_color = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-substitution-texcoord.txt");    vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_light-texture.txt");       fragmentTextFile.loadTextFromFile();
      shader_sub_texture = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-expand-vertex-normal.txt");     vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_maps-translucent.txt");    fragmentTextFile.loadTextFromFile();
      shader_expand_noMaps = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-expand-reflect-vertex-normal.txt"); vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-reflect-no_maps.txt");        fragmentTextFile.loadTextFromFile();
      shader_expand_reflect_noMaps = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-cube_texture.txt");             vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-no_light-cube_texture.txt");  fragmentTextFile.loadTextFromFile();
      shader_cube_map = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-reflect-vertex-normal.txt");    vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-reflect-no_maps.txt");        fragmentTextFile.loadTextFromFile();
      shader_reflect_noMaps = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       // This reflect vertex source serves only the two normal-mapped reflect programs. The one
       // loaded further down serves reflect_diffuse, reflect_diffuse_spec and reflect_plasma.
       vertexTextFile = new myFile("shaders", "vs-reflect_fs-vertex-normal-texcoord.txt"); vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-reflect-diffuse-normals.txt");         fragmentTextFile.loadTextFromFile();
      shader_reflect_diffuse_normals = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-reflect-diffuse-normals-spec.txt");    fragmentTextFile.loadTextFromFile();
      shader_reflect_diffuse_normals_spec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-reflect_vs-vertex-normal-texcoord.txt"); vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-reflect-diffuse.txt");                 fragmentTextFile.loadTextFromFile();
      shader_reflect_diffuse = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-reflect-diffuse-spec.txt");            fragmentTextFile.loadTextFromFile();
      shader_reflect_diffuse_spec = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-reflect-plasma.txt");                  fragmentTextFile.loadTextFromFile();
      shader_reflect_plasma = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       // The refract programs get their own vertex sources but sample the reflect map, as the
       // sampler bindings below show.
       vertexTextFile = new myFile("shaders", "vs-refract-vertex-normal.txt");    vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-refract-no_maps.txt");        fragmentTextFile.loadTextFromFile();
      shader_refract_noMaps = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       vertexTextFile = new myFile("shaders", "vs-refract-vertex-normal-texcoord.txt");    vertexTextFile.loadTextFromFile();
       fragmentTextFile = new myFile("shaders", "fs-refract-diffuse.txt");                 fragmentTextFile.loadTextFromFile();
      shader_refract_diffuse = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

       fragmentTextFile = new myFile("shaders", "fs-refract-diffuse-normals.txt");         fragmentTextFile.loadTextFromFile();
      shader_refract_diffuse_normals = new myShader(vertexTextFile.fileText, fragmentTextFile.fileText);

      // set texture sampler bindings

      shader_texture.activate();
        // Each program is activated before its sampler values are written, so the values land in
        // that program. Each sampler is set to the matching textureSampler constant, which ties
        // sampler names to fixed texture units across every program.
        shader_texture.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_diffuse.activate();
        shader_diffuse.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_diffuse_noSpec.activate();
        shader_diffuse_noSpec.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_diffuse_normals.activate();
        shader_diffuse_normals.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_diffuse_normals.setVariableInt("samplerNormals", textureSamplerNormals);

      shader_diffuse_normals_noSpec.activate();
        shader_diffuse_normals_noSpec.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_diffuse_normals_noSpec.setVariableInt("samplerNormals", textureSamplerNormals);

      shader_diffuse_normals_spec.activate();
        shader_diffuse_normals_spec.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_diffuse_normals_spec.setVariableInt("samplerNormals", textureSamplerNormals);
        shader_diffuse_normals_spec.setVariableInt("samplerSpecular", textureSamplerSpecular);

      shader_diffuse_normals_spec_shine.activate();
        shader_diffuse_normals_spec_shine.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_diffuse_normals_spec_shine.setVariableInt("samplerNormals", textureSamplerNormals);
        shader_diffuse_normals_spec_shine.setVariableInt("samplerSpecular", textureSamplerSpecular);
        shader_diffuse_normals_spec_shine.setVariableInt("samplerShininess", textureSamplerShininess);

      shader_diffuse_spec.activate();
        shader_diffuse_spec.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_diffuse_spec.setVariableInt("samplerSpecular", textureSamplerSpecular);

      shader_ui_icon.activate();
        shader_ui_icon.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_ui_radialFade.activate();
        shader_ui_radialFade.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_transform_uv.activate();
        shader_transform_uv.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_sub_texture.activate();
        shader_sub_texture.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_cube_map.activate();
        shader_cube_map.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      // Every reflect and refract program reads its environment map through samplerReflect on
      // textureSamplerReflect, including the refract variants.
      shader_reflect_noMaps.activate();
        shader_reflect_noMaps.setVariableInt("samplerReflect", textureSamplerReflect);

      shader_reflect_diffuse.activate();
        shader_reflect_diffuse.setVariableInt("samplerReflect", textureSamplerReflect);
        shader_reflect_diffuse.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_reflect_diffuse_normals.activate();
        shader_reflect_diffuse_normals.setVariableInt("samplerReflect", textureSamplerReflect);
        shader_reflect_diffuse_normals.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_reflect_diffuse_normals.setVariableInt("samplerNormals", textureSamplerNormals);

      shader_reflect_diffuse_normals_spec.activate();
        shader_reflect_diffuse_normals_spec.setVariableInt("samplerReflect", textureSamplerReflect);
        shader_reflect_diffuse_normals_spec.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_reflect_diffuse_normals_spec.setVariableInt("samplerNormals", textureSamplerNormals);
        shader_reflect_diffuse_normals_spec.setVariableInt("samplerSpecular", textureSamplerSpecular);

      shader_reflect_diffuse_spec.activate();
        shader_reflect_diffuse_spec.setVariableInt("samplerReflect", textureSamplerReflect);
        shader_reflect_diffuse_spec.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_reflect_diffuse_spec.setVariableInt("samplerSpecular", textureSamplerSpecular);

      shader_reflect_plasma.activate();
        shader_reflect_plasma.setVariableInt("samplerReflect", textureSamplerReflect);

      shader_refract_noMaps.activate();
        shader_refract_noMaps.setVariableInt("samplerReflect", textureSamplerReflect);

      shader_refract_diffuse.activate();
        shader_refract_diffuse.setVariableInt("samplerReflect", textureSamplerReflect);
        shader_refract_diffuse.setVariableInt("samplerDiffuse", textureSamplerDiffuse);

      shader_refract_diffuse_normals.activate();
        shader_refract_diffuse_normals.setVariableInt("samplerReflect", textureSamplerReflect);
        shader_refract_diffuse_normals.setVariableInt("samplerDiffuse", textureSamplerDiffuse);
        shader_refract_diffuse_normals.setVariableInt("samplerNormals", textureSamplerNormals);

      shader_expand_reflect_noMaps.activate();
        shader_expand_reflect_noMaps.setVariableInt("samplerReflect", textureSamplerReflect);

      // Leaves no program bound once setup ends.
      myShader.deactivate();
    }

    // ------------------------------ Private Functions -------------------------------------- 

    void chooseShader(mdlModel theModel, mdlGroup theGroup) {
      // Resets every public field, then derives attribute flags from the mesh buffers and the
      // material, and fetches the textures the material names. Next it tries the special requests
      // in a fixed order, where the first request whose precondition holds wins, then refraction.
      // If nothing claimed the group, it picks a lit or unlit program from the maps actually
      // present. As a last resort, it falls back to a generic program from myShader.
      mdlMesh     useMesh = null;
      mdlMaterial useMaterial = null;

      // choose base shader settings

      if (theGroup.meshIndex >= 0 && theGroup.meshIndex < theModel.numMeshes) {
        // Out-of-range mesh indices leave useMesh null, and the method then exits with no program.
        useMesh = theModel.meshArray[theGroup.meshIndex];
      }
      if (useMesh == null) {
        useShader = null;
        return;
      }

      // An out-of-range material index leaves useMaterial null, which sends the group down the
      // untextured path further on.
      if (theGroup.materialIndex >= 0 && theGroup.materialIndex < theModel.numMaterials) {
        useMaterial = theModel.materialArray[theGroup.materialIndex];
      }

      // clear old shader state

      useShader = null;
      // Clears the previous choice so no texture or flag carries over when the inputs change.
      textureReflect = textureDiffuse = null;
      textureNormals = textureSpecular = textureShininess = null;
      useNormals = useTexCoords = useLighting = useShininess = false;
      useBlending = false;
      useReflectMatrix = false;
      suppressDepth = false;
      premultiplied = true;

      // use basic equipment

      useNormals =      (useMesh.normalBufferID != 0) && (!useMesh.is2D);
      useTexCoords =    (useMesh.texCoordBufferID != 0);
      useLighting =     useNormals;
      // Shininess needs lighting and a non-zero material shininess; a shininess of 0 leads to the
      // noSpec variants later.
      useShininess =    useLighting && (useMaterial != null) && (useMaterial.materialShininess != 0);
      // Any alpha not exactly 1.0f turns on blending, for example 0.5. An alpha of exactly 0 makes
      // the method return just after the null-material check, with useShader still null.
      useBlending =     (useMaterial != null) && (useMaterial.materialAlpha != 1.0f);
      useReflectMatrix =false;
      suppressDepth =   (useMaterial != null) && (useMaterial.suppressDepth);
      premultiplied =   true;

      // Without a material no textures or reflection can apply, so the choice is only lit
      // untextured or plain color.
      if (useMaterial == null) {
        // not textured, no shininess, no reflection
        if (useLighting) useShader = shader_noMaps_noSpec;
        else             useShader = shader_color;
        return;
      }

      // hold out on rendering translucent mtls

      if (useMaterial.materialAlpha == 0.0f) return;

      // locate any reflect texture before texCoord

      if (useNormals && reflectTextureIndex >=0) {
        // A reflect texture is fetched only when the mesh has normals, the global index is set,
        // and the material either reflects or refracts. This runs before the texture lookups so
        // later branches can test textureReflect.
        if (useMaterial.materialReflect != 0.0f || useMaterial.materialRefractiveIndex != 0.0f) {
          textureReflect = textures.getTexture(reflectTextureIndex);
        }
      }

      // locate textures

      if (useTexCoords) {

        // Normal, specular and shininess maps are looked up only when a diffuse texture was found.
        // Specular and shininess maps are looked up only when shininess is on, so a non-null
        // textureSpecular later implies useShininess.
        textureDiffuse = textures.getTexture(useMaterial.textureIndexDiffuse);

        // A diffuse texture with alpha forces blending even for an opaque material, and takes that
        // texture's premultiplied setting.
        if (textureDiffuse != null && textureDiffuse.specHasAlpha) {
          // switch on translucent blending
          useBlending = true;
          // check how texture is blended
          premultiplied = textureDiffuse.specPremultiplied;
        }

        if (textureDiffuse != null) {
          textureNormals = textures.getTexture(useMaterial.textureIndexNormals);
          if (useShininess) {
            textureSpecular = textures.getTexture(useMaterial.textureIndexSpecular);
            textureShininess = textures.getTexture(useMaterial.textureIndexShininess);
          }
        }
      }

      // check for special shader requested

      shaderRequest shaderType = useMaterial.shaderType;

      // The special requests are tested in this order. A request whose precondition fails, such as
      // laser on a mesh without normals, drops through to the refract test and then to the
      // standard pick. Each branch turns off the flags for inputs its program does not take.
      if (shaderType == shaderRequest.laser && useNormals) {
        useShader = shader_laser;
        // Laser keeps normals so setUniforms still uploads normalMatrix, but it drops texture
        // coordinates, lighting and shininess.
        useTexCoords = useLighting = useShininess = false;
        useBlending = true;

      } else if (shaderType == shaderRequest.explosion && useTexCoords) {
        // Explosion, fireball and plasma need texture coordinates but not a loaded diffuse
        // texture; they get blending and lose all lighting.
        useShader = shader_explosion;
        useNormals = useLighting = useShininess = false;
        useBlending = true;

      } else if (shaderType == shaderRequest.fireball && useTexCoords) {
        useShader = shader_fireball;
        useNormals = useLighting = useShininess = false;
        useBlending = true;

      } else if (shaderType == shaderRequest.plasma && useTexCoords) {
        useShader = shader_plasma;
        useNormals = useLighting = useShininess = false;
        useBlending = true;

      } else if (shaderType == shaderRequest.uiRadialFade && textureDiffuse != null) {
        useShader = shader_ui_radialFade;
        useNormals = useLighting = useShininess = false;
        useBlending = true;

      } else if (shaderType == shaderRequest.transformUV && textureDiffuse != null) {
        // A cube-map diffuse texture gets the cube-map program; both choices read
        // transformUVMatrix in setUniforms.
        if (textureDiffuse.specIsCubeMap) {
          useShader = shader_cube_map;
        } else {
          useShader = shader_transform_uv;
        }
        useNormals = useLighting = useShininess = false;

      } else if (shaderType == shaderRequest.uiButton && textureDiffuse != null) {
        useShader = shader_ui_icon;
        useNormals = useLighting = useShininess = false;

      } else if (shaderType == shaderRequest.uiButtonHilite && textureDiffuse != null) {
        // Highlighted and plain buttons share shader_ui_icon; setUniforms sets uni_highlighted
        // from the material's request.
        useShader = shader_ui_icon;
        useNormals = useLighting = useShininess = false;

      } else if (shaderType == shaderRequest.substitution) {
        // Substitution has no precondition. Without a diffuse texture it uses the color variant
        // and drops texture coordinates.
        if (textureDiffuse != null) {
          useShader = shader_sub_texture;
        } else {
          useShader = shader_sub_color;
          useTexCoords = false;
        }
        useNormals = useLighting = useShininess = false;

      } else if (shaderType == shaderRequest.plasmaLight && useTexCoords && useShininess) {
        // The reflecting plasma variant needs a non-zero reflect value and a fetched reflect
        // texture; otherwise the plain lit plasma program is used. Lighting stays on in both
        // cases.
        if (useMaterial.materialReflect != 0.0f && textureReflect != null) {
          useShader = shader_reflect_plasma;
          useReflectMatrix = true;
        } else {
          useShader = shader_plasma_noMaps;
        }
        useBlending = true;

      } else if (shaderType == shaderRequest.expansion && useShininess) { // minor use of "reflect" request!
        // Expansion needs shininess, and takes the reflect variant under the same reflect
        // conditions as plasmaLight.
        if (useMaterial.materialReflect != 0.0f && textureReflect != null) {
          useShader = shader_expand_reflect_noMaps;
          useReflectMatrix = true;
        } else {
          useShader = shader_expand_noMaps;
        }
      } else if (useMaterial != null && useMaterial.materialRefractiveIndex != 0.0f && textureReflect != null) {

        // refract from inside, unlit, to outside

        if (useTexCoords && textureNormals != null && textureDiffuse != null) {
          // Refraction applies when no special request matched, the refractive index is non-zero
          // and a reflect texture was found. Every refract variant turns off lighting. A diffuse
          // texture plus a normal map gives the normal-mapped variant; a diffuse texture with
          // alpha and no normal map gives refract_diffuse.
          useShader = shader_refract_diffuse_normals;
          useLighting = useShininess = false;
          textureSpecular = textureShininess = null;

        } else if (useTexCoords && textureDiffuse != null && textureDiffuse.specHasAlpha) {
          // A diffuse texture without alpha and without a normal map does not qualify here, so it
          // ends up on refract_noMaps with texture coordinates off.
          useShader = shader_refract_diffuse;
          useLighting = useShininess = false;
          textureNormals = textureSpecular = textureShininess = null;
        } else {
          useShader = shader_refract_noMaps;
          useTexCoords = useLighting = useShininess = false;
        }
        // All three refract programs read cubeMatrix and uni_MatRefract.
        useReflectMatrix = true;
      }

      // validate shader compile

      if (useShader != null && useShader.programID == -1) useShader = null;

      // done

      if (useShader != null) {
        // Reaching this point with a program means a special or refract branch chose it and it
        // compiled. One that failed with programID -1 was already set to null and now falls
        // through to the standard pick, with the flags that branch changed still in place.
        if (!useTexCoords) textureDiffuse = textureNormals = textureSpecular = textureShininess = null;
        return;
      }

      // Texture coordinates are only worth feeding when a diffuse texture exists; normal-only mesh
      // texcoords are ignored.
      if (textureDiffuse == null) useTexCoords = false;

      // choose a shader

      if (! useLighting) {
        // The unlit path drops normals and all maps except diffuse. A diffuse color of exactly
        // (1,1,1) picks shader_texture. Any other color, for example (1,0.5,1), picks
        // shader_color_texture, which receives uni_MatColor in setUniforms.
        useNormals = false;
        textureReflect = textureSpecular = textureShininess = textureNormals = null;

        if (textureDiffuse != null) {
          if (useMaterial.materialDiffuse[0] != 1 || useMaterial.materialDiffuse[1] != 1 || useMaterial.materialDiffuse[2] != 1) {
            useShader = shader_color_texture;
          } else {
            useShader = shader_texture;
          }
        } else {
          useTexCoords = false;
          useShader = shader_color;
        }
      } else {

        //  shininess needs diffuse texture

        if (textureDiffuse != null) {

          // The lit path branches on which maps exist. A reflect variant is taken only when
          // shininess is on, materialReflect is non-zero and a reflect texture was found. For
          // example, a diffuse, normal and specular map with reflect 0.4 and a reflect texture
          // gives shader_reflect_diffuse_normals_spec. The same maps with reflect 0 and a
          // shininess map give shader_diffuse_normals_spec_shine.
          if (textureNormals != null) {
            if (textureSpecular != null) {
              if (useShininess && useMaterial.materialReflect != 0 && textureReflect != null) useShader = shader_reflect_diffuse_normals_spec;
              else if (textureShininess != null)                      useShader = shader_diffuse_normals_spec_shine;
              else                                                    useShader = shader_diffuse_normals_spec;
            } else {
              if (useShininess && useMaterial.materialReflect != 0 && textureReflect != null) useShader = shader_reflect_diffuse_normals;
              else if (useShininess)                                  useShader = shader_diffuse_normals;
              else                                                    useShader = shader_diffuse_normals_noSpec;
            }
          } else {
            if (textureSpecular != null) {
              if (useShininess && useMaterial.materialReflect != 0 && textureReflect != null) useShader = shader_reflect_diffuse_spec;
              else                                                    useShader = shader_diffuse_spec;
            } else {
              if (useShininess && useMaterial.materialReflect != 0 && textureReflect != null) useShader = shader_reflect_diffuse;
              else if (useShininess)                                  useShader = shader_diffuse;
              else                                                    useShader = shader_diffuse_noSpec;
            }
          }

        } else if (useShininess) {
          // Untextured lit surfaces use the reflect program only under the same reflect
          // conditions; without shininess, noSpec is used.
          if (useMaterial.materialReflect != 0 && textureReflect != null) {
            useShader = shader_reflect_noMaps;
          } else {
            useShader = shader_noMaps;
          }
        } else {
          useShader = shader_noMaps_noSpec;
        }
      }

      // Marks every program that reads cubeMatrix, so setUniforms uploads reflectMatrix and the
      // reflect or refract strength.
      if (useShader == shader_reflect_noMaps || 
          useShader == shader_reflect_diffuse || 
          useShader == shader_reflect_diffuse_normals || 
          useShader == shader_reflect_diffuse_normals_spec || 
          useShader == shader_reflect_diffuse_spec || 
          useShader == shader_reflect_plasma ||
          useShader == shader_refract_noMaps ||
          useShader == shader_refract_diffuse ||
          useShader == shader_refract_diffuse_normals ||
          useShader == shader_expand_reflect_noMaps) {
        useReflectMatrix = true;

      }

      // Used when the static programs were never created or the chosen one failed to compile. The
      // lighting fallback turns shininess on, and both fallbacks drop texture coordinates, the
      // reflect matrix and every texture.
      if (useShader == null || useShader.programID == -1) {
        if (useLighting && useNormals) {
          useShader = myShader.genericShaderLighting;
          useShininess = true;
        } else {
          useShader = myShader.genericShaderNoLights;
          useLighting = useNormals = false;
        }
        useTexCoords = false;
        useReflectMatrix = false;
        textureReflect = textureDiffuse = textureNormals = textureSpecular = textureShininess = null;
      }
    }

    /// <summary>
    /// There is nothing to release: the programs are static and shared, and textures are only
    /// looked up, not created here.
    /// </summary>
    public void dispose() {
      // no objects shared between different groups (different shaders-needs)
    }

    /// <summary>
    /// Call before setUniforms for each draw of the group. It re-runs chooseShader only when an
    /// input that chooseShader depends on changed since the last call. Once the instance holds a
    /// generic fallback program, it returns at once and keeps that program on every later call.
    /// </summary>
    public void makeReady(mdlModel theModel, mdlGroup theGroup) {

      // some shaders are generated and already cached in myShader
      if (useShader == myShader.genericShaderNoLights || useShader == myShader.genericShaderLighting) return;

      mdlMesh     useMesh = null;
      mdlMaterial useMaterial = null;

      // choose base shader settings
      if (theGroup.meshIndex >= 0 && theGroup.meshIndex < theModel.numMeshes) {
        useMesh = theModel.meshArray[theGroup.meshIndex];
      }
      if (theGroup.materialIndex >= 0 && theGroup.materialIndex < theModel.numMaterials) {
        useMaterial = theModel.materialArray[theGroup.materialIndex];
      }

      // force new shader when data attributes change
      if (useMesh != null) { 
        // A texture-coordinate or normal buffer appearing or disappearing forces a new choice.
        // Each stored value is updated right after its compare.
        if ((useMesh.texCoordBufferID != 0) != previousTexCoords) useShader = null;
        previousTexCoords = (useMesh.texCoordBufferID != 0);
        if ((useMesh.normalBufferID != 0) != previousNormals) useShader = null;
        previousNormals = (useMesh.normalBufferID != 0);
      }

      if (useMaterial != null) {
        // force new shader when data attributes change
        if ((useMaterial.materialAlpha == 1.0f) != (previousAlpha == 1.0f)) useShader = null;
        // Only crossing the opaque/translucent boundary forces a new choice. Alpha going from 1 to
        // 0.5 re-chooses; going from 0.5 to 0.3 does not.
        previousAlpha = useMaterial.materialAlpha;
        // Only a change between zero and non-zero reflect matters, for example 0 to 0.2. A change
        // from 0.2 to 0.5 does not, because setUniforms uploads the value each draw.
        if ((useMaterial.materialReflect == 0.0f) != (previousReflect == 0.0f)) useShader = null;
        previousReflect = useMaterial.materialReflect;
        // The same zero/non-zero rule applies to the refractive index, whose reciprocal is
        // uploaded each draw.
        if ((useMaterial.materialRefractiveIndex == 0.0f) != (previousRefract == 0.0f)) useShader = null;
        previousRefract = useMaterial.materialRefractiveIndex;
        
        bool readyToRender;
        // Each texture the material names is tracked for becoming ready to render, or stopping. A
        // group drawn before its textures finish loading first gets a map-less program, then
        // switches once each map arrives.
        if (useMaterial.textureIndexAmbient >= 0) {
          readyToRender = textures.getState(useMaterial.textureIndexAmbient) == textures.textureState.readyToRender;
          if (readyToRender != previousMapAmbient) {
            // force new shader when data attributes change
            useShader = null;
            previousMapAmbient = readyToRender;
          }
        }

        if (useMaterial.textureIndexDiffuse >= 0) {
          readyToRender = textures.getState(useMaterial.textureIndexDiffuse) == textures.textureState.readyToRender;
          if (readyToRender != previousMapDiffuse) {
            // force new shader when data attributes change
            useShader = null;
            previousMapDiffuse = readyToRender;
            // On the call where the diffuse texture first becomes ready, a material flagged for
            // checking is tested once. If the texture has alpha, the material is switched to
            // translucent culling with depth suppressed. The flag is cleared either way. This runs
            // before chooseShader, so the new suppressDepth value is read in the same call.
            if (useMaterial.checkTextureForAlpha && readyToRender) {
              if (textures.textureHasAlpha(useMaterial.textureIndexDiffuse)) {
                useMaterial.culling = mdlMaterial.cullType.translucent;
                useMaterial.suppressDepth = true;
              }
              useMaterial.checkTextureForAlpha = false;
            }
          }
        }
        if (useMaterial.textureIndexSpecular >= 0) {
          readyToRender = textures.getState(useMaterial.textureIndexSpecular) == textures.textureState.readyToRender;
          if (readyToRender != previousMapSpecular) {
            // force new shader when data attributes change
            useShader = null;
            previousMapSpecular = readyToRender;
          }
        }
        if (useMaterial.textureIndexShininess >= 0) {
          readyToRender = textures.getState(useMaterial.textureIndexShininess) == textures.textureState.readyToRender;
          if (readyToRender != previousMapShininess) {
            // force new shader when data attributes change
            useShader = null;
            previousMapShininess = readyToRender;
          }
        }
        if (useMaterial.textureIndexNormals >= 0) {
          readyToRender = textures.getState(useMaterial.textureIndexNormals) == textures.textureState.readyToRender;
          if (readyToRender != previousMapNormals) {
            // force new shader when data attributes change
            useShader = null;
            previousMapNormals = readyToRender;
          }
        }
      }

      // only choose again when needed
      if (useShader == null) chooseShader(theModel, theGroup);
    }

    /// <summary>
    /// Expects makeReady to have left a non-null useShader. It writes uniforms through that program
    /// using the renderer's active camera and lights, plus the static matrices and time.
    /// </summary>
    public void setUniforms(renderer renderEngine, mdlModel theModel, mdlGroup theGroup) {

      camera    activeCamera = renderEngine.activeCamera;
      lighting  activeLights = renderEngine.activeLights;
      mdlMaterial theMaterial = null;
      if (theGroup.materialIndex >= 0 && theGroup.materialIndex < theModel.numMaterials) {
        theMaterial = theModel.materialArray[theGroup.materialIndex];
      }

      // scene shaded settings

      if (useNormals) {
        // Every program given normals needs normalMatrix. The laser program does not take
        // mvMatrix.
        useShader.setVariableMatrix3("normalMatrix", activeCamera.createNormalMatrix());
        if (useShader != shader_laser) {
          useShader.setVariableMatrix4("mvMatrix", activeCamera.envModelviewMatrix);
        }
      }
      // Every program receives the model-view-projection matrix.
      useShader.setVariableMatrix4("mvpMatrix", activeCamera.createMVPMatrix());

      if (useReflectMatrix) {
        useShader.setVariableMatrix4("cubeMatrix", reflectMatrix);
        // Refract programs get the reciprocal of the refractive index, for example 1.5 becomes
        // about 0.667. All other reflect-matrix programs get the material's reflect strength.
        if (useShader == shader_refract_noMaps || useShader == shader_refract_diffuse || useShader == shader_refract_diffuse_normals) {
          useShader.setVariableFloat("uni_MatRefract", 1.0f / theMaterial.materialRefractiveIndex);
        } else {
          useShader.setVariableFloat("uni_MatReflect", theMaterial.materialReflect);
        }
      }

      // per-shader interpolation uniforms

      if (useShader == shader_ui_radialFade) {
        // The model's shaderParameter1 and shaderParameter2 become the radial fade's
        // texture-coordinate offsets.
        useShader.setVariableFloat("uni_texCoordOffsetX", theModel.shaderParameter1);
        useShader.setVariableFloat("uni_texCoordOffsetY", theModel.shaderParameter2);
      } else if (useShader == shader_sub_texture || useShader == shader_sub_color) {
        // Substitution takes parameters 1 and 2 under these uniform names; only the textured
        // variant also takes parameter 3 as its X texture-coordinate scale.
        useShader.setVariableFloat("uni_999X", theModel.shaderParameter1);
        useShader.setVariableFloat("uni_998X", theModel.shaderParameter2);
        if (useShader == shader_sub_texture) {
          useShader.setVariableFloat("uni_texCoordScaleX", theModel.shaderParameter3);
        }
      } else if (useShader == shader_expand_noMaps || useShader == shader_expand_reflect_noMaps) {
        // Expansion amount comes from shaderParameter1 for both expand programs.
        useShader.setVariableFloat("uni_expand", theModel.shaderParameter1);
      } else if (useShader == shader_transform_uv || useShader == shader_cube_map) {
        // Both UV-transform programs read the shared transformUVMatrix.
        useShader.setVariableMatrix4("uvMatrix", transformUVMatrix);
      }

      // per-shader time uniforms

      if (useShader == shader_ui_icon) {
        // Icons get the shared time and 1 for uni_highlighted only when the material asked for
        // uiButtonHilite.
        useShader.setVariableFloat("uni_timing", currentTime);
        useShader.setVariableInt("uni_highlighted", theMaterial.shaderType == shaderRequest.uiButtonHilite ? 1 : 0);
      } else if (useShader == shader_explosion || useShader == shader_fireball || useShader == shader_plasma || useShader == shader_plasma_noMaps || useShader == shader_reflect_plasma) {
        // The animated effect programs get the shared currentTime for their time-based effects.
        useShader.setVariableFloat("uni_timing", currentTime);
      }

      // lighting-dependant uniforms

      if (useLighting) {
        // Each light array is uploaded at the full shaderMaxLights length, and uni_NumLights gives
        // the count in use.
        useShader.setVariableInt(      "uni_NumLights",             activeLights.lightShaderNum);
        useShader.setVariableVec3Array("uni_LightPosition", lighting.shaderMaxLights,      activeLights.lightShaderPosition);
        useShader.setVariableFloatArray("uni_SpotlightCosCutoff", lighting.shaderMaxLights,activeLights.lightShaderSpotCosCutoff);
        useShader.setVariableFloatArray("uni_SpotlightExponent", lighting.shaderMaxLights, activeLights.lightShaderSpotExponent);
        useShader.setVariableVec3Array("uni_SpotlightDirection", lighting.shaderMaxLights, activeLights.lightShaderSpotDir);
        useShader.setVariableVec3Array("uni_LightAttenuation", lighting.shaderMaxLights,   activeLights.lightShaderAttenuation);
        
        // The two lit plasma programs do not receive an ambient value.
        if (useShader != shader_plasma_noMaps && useShader != shader_reflect_plasma) {
          if (theMaterial != null) {
            // Light ambient is multiplied by material ambient and alpha, for example 0.2 × 1.0 ×
            // 0.5 gives 0.1. Without a material, the light's ambient is passed through unchanged.
            lightShaderAmbient[0] = activeLights.lightShaderAmbient[0] * theMaterial.materialAmbient[0] * theMaterial.materialAlpha;
            lightShaderAmbient[1] = activeLights.lightShaderAmbient[1] * theMaterial.materialAmbient[1] * theMaterial.materialAlpha;
            lightShaderAmbient[2] = activeLights.lightShaderAmbient[2] * theMaterial.materialAmbient[2] * theMaterial.materialAlpha;
          } else {
            lightShaderAmbient[0] = activeLights.lightShaderAmbient[0];
            lightShaderAmbient[1] = activeLights.lightShaderAmbient[1];
            lightShaderAmbient[2] = activeLights.lightShaderAmbient[2];
          }
          useShader.setVariableVec3("uni_LightAmbient", lightShaderAmbient);
        }

        int i, j;
        // j steps by 3 for each light, so light 1 fills entries 3 to 5. Each entry is the light's
        // diffuse times the material's diffuse channel times alpha.
        for (i=0, j=0; i<lighting.shaderMaxLights; i++, j+=3) {
          if (theMaterial != null) {
            lightShaderProduct[j]   = activeLights.lightShaderDiffuse[j] * theMaterial.materialDiffuse[0]  * theMaterial.materialAlpha;
            lightShaderProduct[j+1] = activeLights.lightShaderDiffuse[j+1] * theMaterial.materialDiffuse[1]  * theMaterial.materialAlpha;
            lightShaderProduct[j+2] = activeLights.lightShaderDiffuse[j+2] * theMaterial.materialDiffuse[2]  * theMaterial.materialAlpha;
          } else {
            lightShaderProduct[j]   = activeLights.lightShaderDiffuse[j];
            lightShaderProduct[j+1] = activeLights.lightShaderDiffuse[j+1];
            lightShaderProduct[j+2] = activeLights.lightShaderDiffuse[j+2];
          }
        }
        // Diffuse products must be uploaded before the specular loop below reuses the same buffer.
        useShader.setVariableVec3Array("uni_LightDiffuse", lighting.shaderMaxLights, lightShaderProduct);

        // Specular products follow the same per-light layout and alpha scaling. The material
        // shininess is scaled by 0.3, so 100 becomes 30.
        if (useShininess) {
          for (i=0, j=0; i<lighting.shaderMaxLights; i++, j+=3) {
            if (theMaterial != null) {
              lightShaderProduct[j]   = activeLights.lightShaderSpecular[j] * theMaterial.materialSpecular[0]  * theMaterial.materialAlpha;
              lightShaderProduct[j+1] = activeLights.lightShaderSpecular[j+1] * theMaterial.materialSpecular[1]  * theMaterial.materialAlpha;
              lightShaderProduct[j+2] = activeLights.lightShaderSpecular[j+2] * theMaterial.materialSpecular[2]  * theMaterial.materialAlpha;
            } else {
              lightShaderProduct[j]   = activeLights.lightShaderSpecular[j];
              lightShaderProduct[j+1] = activeLights.lightShaderSpecular[j+1];
              lightShaderProduct[j+2] = activeLights.lightShaderSpecular[j+2];
            }
          }
          useShader.setVariableVec3Array("uni_LightSpecular", lighting.shaderMaxLights, lightShaderProduct);
          useShader.setVariableFloat("uni_MatShininess", theMaterial.materialShininess*0.3f);
        }
      }

      // shader-specific overrides
      
      if (useShader == shader_color || useShader == shader_color_texture ||
          useShader == shader_sub_color || 
          useShader == shader_laser || useShader == shader_plasma || 
          useShader == myShader.genericShaderNoLights) {
        // Color-only programs and the generic unlit program get one RGBA color: diffuse times
        // alpha, with alpha last. For example, diffuse (1,0.5,0) at alpha 0.5 gives
        // (0.5,0.25,0,0.5). Without a material, the color is opaque white.
        float[] clr = new float[4];
        if (theMaterial != null) {
          clr[0] = theMaterial.materialDiffuse[0] * theMaterial.materialAlpha;
          clr[1] = theMaterial.materialDiffuse[1] * theMaterial.materialAlpha;
          clr[2] = theMaterial.materialDiffuse[2] * theMaterial.materialAlpha;
          clr[3] = theMaterial.materialAlpha;
        } else {
          clr[0] = clr[1] = clr[2] = clr[3] = 1.0f;
        }
        useShader.setVariableVec4("uni_MatColor", clr);
        // Among the color programs, only shader_color_texture gets the minimum-alpha value.
        if (useShader == shader_color_texture) useShader.setVariableFloat("uni_MatMinAlpha", 0.001f);
        
      } else if (useShader != shader_cube_map) {
        // All other programs except the cube-map one get uni_MatAlpha, or 1 without a material,
        // plus the minimum-alpha value when a diffuse texture is bound.
        if (theMaterial != null) {
          useShader.setVariableFloat("uni_MatAlpha", theMaterial.materialAlpha);
          if (textureDiffuse != null) {
            useShader.setVariableFloat("uni_MatMinAlpha", 0.001f);
          }
        } else {
          useShader.setVariableFloat("uni_MatAlpha", 1);
        }
      }
    }
  }
}
