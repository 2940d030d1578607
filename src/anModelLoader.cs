using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Tao.OpenGl;

namespace Model
{
  // Reads the meshes of a 3ds Max ASCII export (.ase) and draws their triangles with face normals.
  public class anModelLoader
  {
    // Each face holds its three corners, x, y and z one after another.
    private List<float[]> faces = new List<float[]>();
    private List<float[]> normals = new List<float[]>();

    public void LoadModel(string file)
    {
      List<float[]> vertices = new List<float[]>();
      // Vertex and face numbers count from 0 again in each *GEOMOBJECT.
      int first_face = 0;
      foreach (string line in File.ReadAllLines(file))
      {
        string[] w = line.Split(new char[] { ' ', '\t', ':' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) continue;
        switch (w[0])
        {
          case "*GEOMOBJECT":
            vertices.Clear();
            first_face = faces.Count;
            break;
          case "*MESH_VERTEX":
            vertices.Add(numbers(w));
            break;
          case "*MESH_FACE":
            // *MESH_FACE 0: A: 0 B: 2 C: 3 AB: 1 ...
            float[] face = new float[9];
            for (int i = 0; i < 3; ++i)
              Array.Copy(vertices[int.Parse(w[3 + 2 * i])], 0, face, 3 * i, 3);
            faces.Add(face);
            normals.Add(new float[3]);
            break;
          case "*MESH_FACENORMAL":
            normals[first_face + int.Parse(w[1])] = numbers(w);
            break;
        }
      }
    }

    // The three numbers after the keyword and the index.
    private static float[] numbers(string[] w)
    {
      float[] n = new float[3];
      for (int i = 0; i < 3; ++i)
        n[i] = float.Parse(w[2 + i], CultureInfo.InvariantCulture);
      return n;
    }

    public void DrawModel()
    {
      Gl.glBegin(Gl.GL_TRIANGLES);
      for (int i = 0; i < faces.Count; ++i)
      {
        Gl.glNormal3f(normals[i][0], normals[i][1], normals[i][2]);
        for (int j = 0; j < 9; j += 3)
          Gl.glVertex3f(faces[i][j], faces[i][j + 1], faces[i][j + 2]);
      }
      Gl.glEnd();
    }
  }
}
