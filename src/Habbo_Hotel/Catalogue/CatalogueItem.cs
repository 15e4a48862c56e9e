using System;
using System.Data;

namespace Torpeedo.Habbo_Hotel.Catalogue
{
    /// <summary>
    /// A catalogue item (one furniture template), or a furniture item of that template when read
    /// from a row of the furniture table joined with the template's.
    /// </summary>
    public class CatalogueItem
    {
        public int TemplateID;
        public string Name;
        public int Cost_Credits;
        public int Cost_Pixels;
        /// <summary>
        /// "s" for a floor item, "i" for a wall item.
        /// </summary>
        public string Type;
        public int SpriteID;

        /// <summary>
        /// The furniture item's own id, and where it stands; 0 and empty for a template alone.
        /// </summary>
        public int ID;
        public int X;
        public int Y;
        public int Rotation;
        public string WallPosition = "";
        public string ExtraData = "";

        /// <summary>
        /// A room dimmer's current preset, and its presets 1 to 3 as "state,#colour,intensity".
        /// </summary>
        public int PresetCur;
        public string[] Presets = new string[4];

        public static CatalogueItem Parse(DataRow dRow)
        {
            CatalogueItem Item = new CatalogueItem();
            Item.TemplateID = Convert.ToInt32(dRow["templateid"]);
            Item.Name = dRow["name"].ToString();
            Item.Cost_Credits = Convert.ToInt32(dRow["cost_credits"]);
            Item.Cost_Pixels = Convert.ToInt32(dRow["cost_pixels"]);
            Item.Type = dRow["type"].ToString();
            Item.SpriteID = Convert.ToInt32(dRow["spriteid"]);

            if (dRow.Table.Columns.Contains("id"))
            {
                Item.ID = Convert.ToInt32(dRow["id"]);
                Item.X = Convert.ToInt32(dRow["x"]);
                Item.Y = Convert.ToInt32(dRow["y"]);
                Item.Rotation = Convert.ToInt32(dRow["rotation"]);
                Item.WallPosition = dRow["wallpos"].ToString();
                Item.ExtraData = dRow["extradata"].ToString();
            }
            return Item;
        }
    }
}
