// Rooms, room types, products, extra products: SdlRoom, SdlRoomType, SdlProductType, SdlProduct, SdlExtraProduct.
using System;
using System.Linq;
using LANREVO;
using Xunit;

namespace Tests.Lanrevo.Venues
{
    /// <summary>
    /// Covers a venue's room and product tables: room types and rooms built by Make.RoomType,
    /// product types with their products, UpdateRooms growing a venue's room stock, and a
    /// reservation's extra products. Each test saves through LANREVO and reads back through LoadAll
    /// or load. It then compares the fields as object arrays, so one wrong field shows the whole
    /// row.
    /// </summary>
    public class RoomTests
    {
        [Fact]
        public void SavedRoomsAndProductsLoadBack()
        {
            SdlVenue v = Make.Venue("Inn");
            SdlRoomType t = Make.RoomType(v.VenueID, "Family Suite", 2);
            t.MaxPaxChild1 = 3;
            t.AlwaysVisible = false;
            // The read-back below also confirms the update keeps RoomCount 2, which Make.RoomType
            // set, alongside the changed fields.
            Assert.True(t.save());   // the UPDATE branch
            SdlRoomType tb = SdlRoomType.LoadAll(v.VenueID).Single();
            Assert.True(tb.load(tb.RoomTypeID));
            Assert.Equal(new object[] { "Family Suite", 3, false, 2 }, new object[] { tb.ProductTypeName, tb.MaxPaxChild1, tb.AlwaysVisible, tb.RoomCount });
            // A second type forces the name lookup to choose between two rows, so Single proves
            // the filter matched just one.
            Make.RoomType(v.VenueID, "Dorm", 1);
            Assert.Equal(t.ProductTypeID, SdlRoomType.LoadAll(v.VenueID, "FAMILY suite").Single().ProductTypeID);   // LOWER(name) = @RoomType

            SdlRoom rb = new SdlRoom();
            Assert.True(rb.load(SdlRoom.loadAll(v.VenueID).First().RoomID));
            // The test never set ShowWebsite, yet it loads back true.
            Assert.Equal(new object[] { t.ProductTypeID, true }, new object[] { rb.ProductTypeID, rb.ShowWebsite });
            Assert.Equal(t.ProductTypeID, SdlRoom.GetProductTypeID(rb.ProductID, v.VenueID));

            SdlProductType pt = new SdlProductType { VenueID = v.VenueID, Type = "Meals", Description = "Food", Price = 95.5m, Taxed = false, Levy2Applied = true };
            Assert.True(pt.Save());
            SdlProduct p = new SdlProduct { VenueID = v.VenueID, ProductTypeID = pt.ProductTypeID, Code = "BF", Description = "Breakfast", Price = 120m, DisplayOnWeb = false };
            Assert.True(p.Save());
            SdlProductType ptb = SdlProductType.LoadAll(-1, v.VenueID).Single();
            Assert.True(ptb.Load(ptb.ProductTypeID));
            // ProductsAllocated is 1 because one product, p, was saved under this type.
            Assert.Equal(new object[] { 95.5m, false, 1 }, new object[] { ptb.Price, ptb.Taxed, ptb.ProductsAllocated });
            SdlProduct pb = SdlProduct.LoadAll(-1, v.VenueID).Single();
            Assert.True(pb.Load(pb.ProductID));
            Assert.Equal(new object[] { "Breakfast", 120m, false }, new object[] { pb.Description, pb.Price, pb.DisplayOnWeb });
            SdlProduct.PackageProduct pp = SdlProduct.GetPackageProduct(p.ProductID);   // tax and levies from its type
            // p set none of these flags. Taxed false and Levy2Applied true match pt, the product
            // type.
            Assert.Equal(new object[] { "Breakfast", false, false, true }, new object[] { pp.Description, pp.Taxed, pp.Levy1Applied, pp.Levy2Applied });
        }

        // UpdateRooms tops a venue up to its room count, in the first room type (SELECT TOP 1), or a new "Accommodation".
        [Fact]
        public void UpdateRoomsAddsMissingRooms()
        {
            SdlVenue v = Make.Venue("Growing");
            Make.RoomType(v.VenueID, "Standard", 1);
            Assert.True(SdlRoom.UpdateRooms(v.VenueID, 4));
            // One existing room topped up to 4 means 3 rooms added to Standard, with no new type
            // created.
            Assert.Equal(4, SdlRoomType.LoadAll(v.VenueID).Single().RoomCount);

            SdlVenue empty = Make.Venue("New");
            Assert.True(SdlRoom.UpdateRooms(empty.VenueID, 2));
            // With no room type at all, UpdateRooms creates one named Accommodation and puts both
            // rooms in it.
            Assert.Equal("Accommodation", SdlRoomType.LoadAll(empty.VenueID).Single().ProductTypeName);
            Assert.Equal(2, SdlRoom.loadAll(empty.VenueID).Length);
        }

        // A reservation's extra products are replaced as a whole by SaveAll; an empty code is written as '?'.
        [Fact]
        public void ExtraProductsAreReplacedPerReservation()
        {
            // Only an ID is drawn and no reservation row is saved, so the extra products are
            // stored under a bare ID.
            int resID = SdlDB.getNextValue(SdlDB.newConnection(), "Row_ReservationID", "SdReservations");
            SdlExtraProduct wine = new SdlExtraProduct { ProductID = 5, Description = "Wine", Quantity = 2, Price = 80m, EffectiveDate = new DateTime(2030, 3, 4) };
            SdlExtraProduct.SaveAll(resID, new[] { wine, new SdlExtraProduct() });
            // The second SaveAll drops the blank product from the first, leaving wine alone.
            // Wine's unset Code reads back as a question mark.
            SdlExtraProduct.SaveAll(resID, new[] { wine });
            SdlExtraProduct b = SdlExtraProduct.LoadAll(resID).Single();
            Assert.Equal(new object[] { "Wine", 2, 80m, new DateTime(2030, 3, 4), "?" }, new object[] { b.Description, b.Quantity, b.Price, b.EffectiveDate.Date, b.Code });
        }
    }
}
