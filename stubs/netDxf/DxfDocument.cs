// Stand-in for netDxf, which no registry here serves: collects points, circles and lines on their
// layers and saves them as an ASCII DXF file (AutoCAD 2000, AC1015).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    public readonly record struct Vector2(double X, double Y);

    public class AciColor
    {
        // The standard colours of the AutoCAD colour index: 1 red, 2 yellow, 3 green, 4 cyan, 5 blue,
        // 6 magenta, 7 white.
        private static readonly int[] StandardColors = { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF };

        public AciColor(byte r, byte g, byte b)
        {
            Rgb = (r << 16) | (g << 8) | b;
        }

        internal int Rgb { get; }

        // The nearest index is not searched: any other colour is written as white, with its true
        // colour beside it.
        internal int Index
        {
            get
            {
                int i = System.Array.IndexOf(StandardColors, Rgb);
                return i < 0 ? 7 : i + 1;
            }
        }
    }

    public class DxfDocument
    {
        private readonly List<EntityObject> entities = new List<EntityObject>();

        public void AddEntity(EntityObject entity)
        {
            entities.Add(entity);
        }

        /// <summary>
        /// Writes the LAYER table (the first layer of each name sets its colour) and the entities.
        /// </summary>
        public void Save(string path)
        {
            var dxf = new StringWriter(CultureInfo.InvariantCulture) { NewLine = "\r\n" };
            int handle = 0x10;
            void Write(int code, object value) => dxf.Write("{0,3}\r\n{1}\r\n", code, value);
            string Next() => (handle++).ToString("X");

            Write(0, "SECTION"); Write(2, "HEADER");
            Write(9, "$ACADVER"); Write(1, "AC1015");
            var layers = entities.Select(e => e.Layer).GroupBy(l => l.Name).Select(g => g.First()).ToList();
            Write(9, "$HANDSEED"); Write(5, (handle + layers.Count + entities.Count + 1).ToString("X"));
            Write(0, "ENDSEC");

            Write(0, "SECTION"); Write(2, "TABLES");
            Write(0, "TABLE"); Write(2, "LAYER"); Write(5, Next()); Write(100, "AcDbSymbolTable"); Write(70, layers.Count);
            foreach (var layer in layers)
            {
                Write(0, "LAYER"); Write(5, Next()); Write(100, "AcDbSymbolTableRecord"); Write(100, "AcDbLayerTableRecord");
                // Code 420 carries the true colour as 0xRRGGBB. For pure red, (255, 0, 0) gives
                // index 1 and 420 value 16711680.
                Write(2, layer.Name); Write(70, 0); Write(62, layer.Color.Index); Write(420, layer.Color.Rgb); Write(6, "CONTINUOUS");
            }
            Write(0, "ENDTAB");
            Write(0, "ENDSEC");

            Write(0, "SECTION"); Write(2, "ENTITIES");
            foreach (var entity in entities)
            {
                Write(0, entity.DxfName); Write(5, Next()); Write(100, "AcDbEntity"); Write(8, entity.Layer.Name);
                foreach (var (code, value) in entity.Values())
                {
                    Write(code, value);
                }
            }
            Write(0, "ENDSEC");
            Write(0, "EOF");
            File.WriteAllText(path, dxf.ToString());
        }
    }
}

namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AciColor Color { get; set; } = new AciColor(255, 255, 255);
    }
}

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0");

        internal abstract string DxfName { get; }

        // The group codes and values that follow the entity's layer.
        internal abstract IEnumerable<(int, object)> Values();
    }

    public class Point : EntityObject
    {
        private readonly double x, y, z;

        public Point(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal override string DxfName => "POINT";

        internal override IEnumerable<(int, object)> Values() => new (int, object)[] { (100, "AcDbPoint"), (10, x), (20, y), (30, z) };
    }

    public class Circle : EntityObject
    {
        private readonly Vector2 center;
        private readonly double radius;

        public Circle(Vector2 center, double radius)
        {
            this.center = center;
            this.radius = radius;
        }

        internal override string DxfName => "CIRCLE";

        internal override IEnumerable<(int, object)> Values() => new (int, object)[] { (100, "AcDbCircle"), (10, center.X), (20, center.Y), (30, 0.0), (40, radius) };
    }

    public class Line : EntityObject
    {
        private readonly Vector2 start, end;

        public Line(Vector2 start, Vector2 end)
        {
            this.start = start;
            this.end = end;
        }

        internal override string DxfName => "LINE";

        internal override IEnumerable<(int, object)> Values() => new (int, object)[] { (100, "AcDbLine"), (10, start.X), (20, start.Y), (30, 0.0), (11, end.X), (21, end.Y), (31, 0.0) };
    }
}
