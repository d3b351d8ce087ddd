/*
 * Holds one material's surface description: colours, alpha, shininess, illumination mode, culling
 * and depth flags, a shader choice, and five texture slots, each tracked by a file name and an
 * index into the shared textures store. The names are filled in first, and registerTextures then
 * turns them into indices using the cube-map, repeat and mipmap flags stored on the material, so
 * those flags should be set before registering. copyMaterial overwrites this material in place
 * from another one. dispose and disposeTexures release the shader and textures and reset the
 * indices, with -1 meaning no texture is registered for that slot.
 */
#region ================== Namespaces

using System;
using tools;
using tools.platform;
using rendering.core;

#endregion

namespace rendering.model
{
    class mdlMaterial
    {
        #region ================== Constructor

        // Each face of the geometry can specify a diffuse color on the face, a texture per the UV texture map, or a decal texture

        public mdlMaterial()
        {
            // defaults

            materialName       = null;        
            // Each material builds its own shaderSetup, which dispose later releases and nulls.
            shader             = new shaderSetup();
            textureNameAmbient = null;
            textureNameDiffuse = null;
            textureNameSpecular = null;
            textureNameShininess= null;
            textureNameNormals = null;
            // -1 marks a slot with no registered texture, and registerTextures only looks up slots
            // still at -1.
            textureIndexAmbient = -1;
            textureIndexDiffuse = -1;
            textureIndexSpecular= -1;
            textureIndexShininess= -1;
            textureIndexNormals = -1;
            // highlight is illumination mode 2 in the enum below.
            materialIllumination = illumination.highlight;
            materialShininess  = 0f;
            materialAlpha      = 1f;
            materialReflect    = 0f;
            materialRefractiveIndex = 0f;
            materialAmbient    = new float[3];
            materialDiffuse    = new float[3];
            materialSpecular   = new float[3];
            materialEmission   = new float[3];
            // Ambient and diffuse start white and specular and emission start black, so a material
            // with no colours or textures set is plain white with no highlight, and alpha 1 makes
            // it opaque; checkTextureForAlpha is not assigned here and keeps the C# default of
            // false.
            materialAmbient[0] = materialAmbient[1] = materialAmbient[2] = 1f;
            materialDiffuse[0] = materialDiffuse[1] = materialDiffuse[2] = 1f;
            materialSpecular[0] = materialSpecular[1] = materialSpecular[2] = 0f;
            materialEmission[0] = materialEmission[1] = materialEmission[2] = 0f;
            shaderType   = shaderSetup.shaderRequest.normal;
            culling      = cullType.cullBack;
            suppressDepth = false;
            textureRepeat = true;
            textureMipmap = true;
            textureIsCubeMap = false;
        }

        /// <summary>
        /// Either branch leaves every texture index at -1. true first releases the textures in the
        /// shared store through disposeTexures, while false only drops this material's references
        /// and leaves the textures loaded for other materials that use the same indices.
        /// </summary>
        public void dispose(bool disposeTexuresToo)
        {
            materialName        = null;
            // The null check lets dispose run a second time without throwing on the already
            // released shader.
            if (shader != null)
            {
                shader.dispose();
            }
            shader              = null;
            if (disposeTexuresToo)
            {
                disposeTexures(false);
            }
            else
            {
                textureIndexAmbient   = -1;
                textureIndexDiffuse   = -1;
                textureIndexSpecular  = -1;
                textureIndexShininess = -1;
                textureIndexNormals   = -1;
            }
            textureNameAmbient  = null;
            textureNameDiffuse  = null;
            textureNameSpecular = null;
            textureNameShininess= null;
            textureNameNormals  = null;
            // Once these arrays are null, copyMaterial on this instance throws when it writes into
            // them, so a disposed material should not be reused.
            materialAmbient     = null;
            materialDiffuse     = null;
            materialSpecular    = null;
            materialEmission    = null;
        }

        #endregion


        #region ================== Methods

        // Material definitions
        public enum illumination
        {
            colorOn_AmbientOff = 0,
            colorOn_AmbientOn = 1,
            highlight = 2,
            reflection_RayTrace = 3,
            transGlassOn_ReflectRayOn = 4,
            reflectFresnelOnRayOn = 5,
            transRefract_ReflectFresOffRayOn = 6,
            transRefract_ReflectFresOnRayOn = 7,
            reflectOn_RayTraceOff = 8,
            transGlassOn_ReflectRayOff = 9,
            castsShadowsOntoInvisible = 10
        };

        public enum cullType { cullBack, cullFront, translucent, noCull }


        // The material is defined explicitly
        public String materialName ;        
        public shaderSetup shader;
        public String textureNameAmbient ;
        public String textureNameDiffuse ;
        public String textureNameSpecular;
        public String textureNameShininess;
        public String textureNameNormals;
        public int textureIndexAmbient;  // textures[]
        public int textureIndexDiffuse;  // textures[]
        public int textureIndexSpecular; // textures[]
        public int textureIndexShininess; // textures[]
        public int textureIndexNormals;  // textures[]
        public illumination materialIllumination;
        public float materialShininess;
        public float materialAlpha;
        public float materialReflect;
        public float materialRefractiveIndex;
        public float[] materialAmbient;
        public float[] materialDiffuse;
        public float[] materialSpecular;
        public float[] materialEmission;
        public shaderSetup.shaderRequest shaderType;
        public cullType culling;
        public bool suppressDepth;
        /// <summary>
        /// Only copyMaterial writes this field in this class.
        /// </summary>
        public bool checkTextureForAlpha;
        public bool textureRepeat;
        public bool textureMipmap;
        public bool textureIsCubeMap;

        /// <summary>
        /// With keepReferences true the indices are left unchanged, so a later registerTextures
        /// call skips those slots because they are no longer -1.
        /// </summary>
        public void disposeTexures(bool keepReferences)
        {
            textures.disposeTexture(textureIndexAmbient);
            textures.disposeTexture(textureIndexDiffuse);
            textures.disposeTexture(textureIndexSpecular);
            textures.disposeTexture(textureIndexShininess);
            textures.disposeTexture(textureIndexNormals);
            // The release calls above run for every slot whatever its index, including slots still
            // at -1.
            if (!keepReferences)
            {
                textureIndexAmbient = -1;
                textureIndexDiffuse = -1;
                textureIndexSpecular = -1;
                textureIndexShininess = -1;
                textureIndexNormals = -1;
            }
        }

        public void registerTextures(String filePath)
        {
            // Only the diffuse, specular, shininess and normal-map names are looked up here, and a
            // slot is skipped when its index is already set or its name is null, so a second call
            // registers nothing again.
            if (textureIndexDiffuse == -1 && textureNameDiffuse != null)
            {
                // filePath and the texture name are passed together to locate the image; the
                // cube-map, repeat and mipmap flags come from this material at the moment of the
                // call.
                textureIndexDiffuse = textures.getIndex(filePath, textureNameDiffuse, textureIsCubeMap, true, textureRepeat, textureMipmap);
            }

            if (textureIndexSpecular == -1 && textureNameSpecular != null)
            {
                textureIndexSpecular = textures.getIndex(filePath, textureNameSpecular, textureIsCubeMap, true, textureRepeat, textureMipmap);
            }

            if (textureIndexShininess == -1 && textureNameShininess != null)
            {
                textureIndexShininess = textures.getIndex(filePath, textureNameShininess, textureIsCubeMap, true, textureRepeat, textureMipmap);
            }

            if (textureIndexNormals == -1 && textureNameNormals != null)
            {
                textureIndexNormals = textures.getIndex(filePath, textureNameNormals, textureIsCubeMap, true, textureRepeat, textureMipmap);
            }
        }
        /// <summary>
        /// Copies every field by value into this material's existing arrays, so both materials
        /// share texture indices but not colour arrays. A null source leaves this material
        /// unchanged.
        /// </summary>
        public void copyMaterial( mdlMaterial source )
        {
            // A null source returns before any field is touched.
            if (source == null) return;

            materialName        = source.materialName;
            // Nothing is taken from the source's shader; this material keeps its own shaderSetup
            // object and only clears its useShader.
            shader.useShader    = null;
            textureNameAmbient  = source.textureNameAmbient;
            textureNameDiffuse  = source.textureNameDiffuse;
            textureNameSpecular = source.textureNameSpecular;
            textureNameShininess= source.textureNameShininess;
            textureNameNormals  = source.textureNameNormals;
            // The indices are copied as plain integers, so both materials then point at the same
            // entries in the shared store, and disposing textures through one affects the other.
            textureIndexAmbient = source.textureIndexAmbient;
            textureIndexDiffuse = source.textureIndexDiffuse;
            textureIndexSpecular= source.textureIndexSpecular;
            textureIndexShininess= source.textureIndexShininess;
            textureIndexNormals = source.textureIndexNormals;
            materialIllumination = source.materialIllumination;
            materialShininess   = source.materialShininess;
            materialAlpha       = source.materialAlpha;
            materialReflect     = source.materialReflect;
            materialRefractiveIndex = source.materialRefractiveIndex;
            // Elements are copied into this material's existing arrays, so both materials need
            // non-null colour arrays of at least three entries. For example, a source diffuse of
            // {0.5, 0.2, 0.1} is written into this material's own diffuse array, and later edits
            // to the source's array do not reach this copy.
            for (int i = 0; i < 3; i++)
            {
                materialAmbient[i]  = source.materialAmbient[i];
                materialDiffuse[i]  = source.materialDiffuse[i];
                materialSpecular[i] = source.materialSpecular[i];
                materialEmission[i] = source.materialEmission[i];
            }
            shaderType          = source.shaderType;
            culling             = source.culling;
            suppressDepth       = source.suppressDepth;
            textureRepeat       = source.textureRepeat;
            textureMipmap       = source.textureMipmap;
            textureIsCubeMap    = source.textureIsCubeMap;
            // This is the only place in the class that sets checkTextureForAlpha to anything other
            // than its default.
            checkTextureForAlpha = source.checkTextureForAlpha;
        }
        #endregion
    }
}
