/*
 * Turns each decoded client message into replies by switching on its ID in Handle, reading
 * parameters out of Message.Content with VL64 and B64 decoding, and building serverMessage packets
 * from wired VL64 numbers, strings and separator characters. State is kept per connection in
 * fields. Login ("F_") fills UserManager, user and Connection.Session, and entering a room ("FG")
 * sets Room, roomInstance and roomUser. The later room, furniture, badge, dimmer and pet cases
 * read those fields, so they rely on the client sending messages in that order. Several cases call
 * Handle again with a message they build themselves, to reuse another case's reply. IDs with no
 * case are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torpeedo.Core;
using Torpeedo.Habbo_Hotel;
using Torpeedo.Habbo_Hotel.Artificial_Intelligence;
using Torpeedo.Habbo_Hotel.Artificial_Intelligence.Pets;
using Torpeedo.Habbo_Hotel.Catalogue;
using Torpeedo.Habbo_Hotel.Help_Tool;
using Torpeedo.Habbo_Hotel.Legacy;
using Torpeedo.Habbo_Hotel.Rooms;
using Torpeedo.Habbo_Hotel.Sessions;
using Torpeedo.Habbo_Hotel.Users;
using Torpeedo.Net.Messages;

namespace Torpeedo.Net
{
    /// <summary>
    /// One instance serves one gameConnection. Its fields carry that connection's login and current
    /// room between calls to Handle.
    /// </summary>
    public class gameMessageHandler
    {
        /// <summary>
        /// Set once by the constructor. Every reply goes out through it, and its connectionID is
        /// passed to the log and to the room interactor calls.
        /// </summary>
        internal gameConnection Connection;
        /// <summary>
        /// Null until a login message creates it. The pet level-up path and the pet info case
        /// ("ny") call GetUser on it to look up the owner's name.
        /// </summary>
        internal userManager UserManager;
        /// <summary>
        /// The logged-in user, loaded during login. Catalogue.BuyItem receives it by ref, so a
        /// purchase may replace the object this field points at.
        /// </summary>
        public User user;
        /// <summary>
        /// Created during a successful login and used only to build the rights list sent right
        /// after.
        /// </summary>
        internal roleManager RankManager;


        /// <summary>
        /// Room data loaded when entering a room. The settings case (FQ) edits this object in place
        /// and saves it with UpdateRoom.
        /// </summary>
        internal RoomInfo Room;
        /// <summary>
        /// The live room the user entered. It gives access to room users, to the furniture
        /// Interactor and to the pet Intelligence.
        /// </summary>
        internal RoomInstance roomInstance;
        /// <summary>
        /// This user's entry in roomInstance, captured in FG after addUser. Some cases read it
        /// directly, while others fetch the entry again with GetUser before checking rights.
        /// </summary>
        internal RoomUser roomUser;

        /// <summary>
        /// Each handler creates its own catalogue, room and help managers. Some of their calls load
        /// data that a later call reads, so the order of calls in each case matters.
        /// </summary>
        internal CatalogueManager Catalogue = new CatalogueManager();
        internal RoomManager roomManager = new RoomManager();
        internal HelpTool FAQManager = new HelpTool();

        public gameMessageHandler(gameConnection Connection)
        {
            // Only the connection is stored here. User and room fields stay unset until the
            // matching client messages arrive.
            this.Connection = Connection;
        }

        /// <summary>
        /// Handles a clients message.
        /// </summary>
        /// <param name="Message">The message.</param>
        public void Handle(clientMessage Message)
        {
            // Every message is logged before dispatch, including the ones that Handle builds and
            // passes to itself.
            Environment.GetLog().writeClientMessage(Connection.connectionID, Message);

            // One variable is reused for each packet in turn. Every reply assigns a new
            // serverMessage before appending to it.
            serverMessage serverMessage1 = null;

            // The two-character message ID picks the case. Content carries the parameters that
            // each case parses in its own way.
            switch (Message.ID)
            {
                case "@t":
                    // Skips the first two characters and splits the rest on spaces. The code then
                    // reads Params[0] and Params[1], so it expects at least two words.
                    string[] Params = Message.Content.Substring(2).Split(" ".ToCharArray());

                    // The room's pet intelligence runs the command for this room user and returns
                    // the affected pet, or null.
                    Pet Pet = roomInstance.Intelligence.HandleCommand(Params[0], roomInstance.RoomInfo.RoomID, Params[1], roomUser);

                    // A reply goes out only when a pet came back and earned some experience. A
                    // null pet or zero experience sends nothing.
                    if (Pet != null && Pet.PetEarntExp != 0)
                    {
                        // Tells everyone in the room the pet ID, the pet's in-room ID and the
                        // experience it just earned.
                        serverMessage1 = new serverMessage("Ia");
                        serverMessage1.appendWiredVL64(Pet.PetID);
                        serverMessage1.appendWiredVL64(roomInstance.Intelligence.GetPet(Pet).RoomPetID);
                        serverMessage1.appendWiredVL64(Pet.PetEarntExp);

                        roomInstance.RoomBroadcast(serverMessage1);

                        // On a level-up, the room first gets a broadcast naming the owner, and
                        // then only this connection gets the updated pet card.
                        if (Pet.NewLevel)
                        {
                            serverMessage1 = new serverMessage("@X");
                            serverMessage1.appendWiredVL64(roomInstance.Intelligence.GetPet(Pet).RoomPetID);
                            // The owner's username is fetched through UserManager, which is set
                            // only after login, and a fixed level-up text follows it.
                            serverMessage1.Append(UserManager.GetUser(Pet.PetOwner).Username + ", ");
                            serverMessage1.Append("ho raggiunto un nuovo Livello!");

                            roomInstance.RoomBroadcast(serverMessage1);

                            serverMessage1 = new serverMessage("IZ");
                            serverMessage1.appendWiredVL64(Pet.PetID);
                            serverMessage1.Append(Pet.PetName);
                            serverMessage1.appendChar(2);
                            // The pre-increment raises Pet.PetLevel on the object itself before
                            // the value is written. A pet at level 4 is sent as level 5 and now
                            // holds 5 in memory.
                            serverMessage1.appendWiredVL64(++Pet.PetLevel);
                            serverMessage1.Append(Pet.PetType);
                            // Character 32 is a space, which joins type, race and colour into one
                            // field. The pet list ("nx") and the pet info ("ny") use the same
                            // layout.
                            serverMessage1.appendChar(32);
                            serverMessage1.Append(Pet.PetRace);
                            serverMessage1.appendChar(32);
                            serverMessage1.Append(Pet.PetColour);
                            serverMessage1.appendChar(2);
                            serverMessage1.appendWiredVL64(Pet.PetType); //PetType?

                            Connection.sendMessage(serverMessage1);
                        }

                        // Passes Handle a message built from "n|" plus the VL64 pet ID, so the pet
                        // command list goes out again. This happens whenever experience was
                        // earned, not only on a level-up.
                        Handle(new clientMessage("n|" + Encoding.encodeVL64(Pet.PetID)));
                    }
                    break;
                #region Environment

                case "CN":
                    // Fixed reply that ignores Content. Every value below is a constant.
                    serverMessage1 = new serverMessage("DA");

                    serverMessage1.appendWiredVL64(9);

                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);

                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(1);

                    serverMessage1.appendWiredVL64(3);
                    serverMessage1.appendWiredVL64(0);

                    serverMessage1.appendWiredVL64(2);
                    serverMessage1.appendWiredVL64(1);

                    serverMessage1.appendWiredVL64(4);
                    serverMessage1.appendWiredVL64(0);

                    serverMessage1.appendWiredVL64(5);
                    // A date format pattern string in the .NET style, sent as text.
                    serverMessage1.Append("dd-MM-yyyy");

                    serverMessage1.appendWiredVL64(7);
                    serverMessage1.appendChar(2);

                    serverMessage1.appendWiredVL64(8);
                    serverMessage1.Append("hotel-co.uk");

                    serverMessage1.appendWiredVL64(9);

                    Connection.sendMessage(serverMessage1);
                    break;
                #endregion

                #region Session

                case "F_":
                    // Once Session is set, any further login message is ignored, so the login
                    // steps run once per connection.
                    if (Connection.Session != null)
                        break;
                    //Our login, cache it.
                    string AuthTicket = Message.Content.Substring(2);
                    // A new userManager is created for each login, and it is kept in the field for
                    // the later cases.
                    this.UserManager = new userManager();
                    // Three results are handled: 0 logs in, 1 ends the connection and 2 sends a
                    // ban text first. Any other value sends nothing and leaves Session unset.
                    byte LoginResult = this.UserManager.UserLogin(AuthTicket);

                    if (LoginResult == 0)
                    {
                        //It exists!
                        this.user = this.UserManager.GetUser(AuthTicket);
                        // Sets the login time and adds 20 pixels in memory. UpdateUser then stores
                        // both, and the user is read back afterwards so the field holds what was
                        // saved.
                        user.LastLogin = DateTime.Now;

                        user.Pixels += 20;

                        this.UserManager.UpdateUser(this.user);
                        this.user = this.UserManager.GetUser(AuthTicket);

                        // Session is filled from its own GetUser call. From here on it is
                        // non-null, which blocks a second login.
                        Connection.Session = UserManager.GetUser(AuthTicket);

                        RankManager = new roleManager();

                        serverMessage1 = new serverMessage("@B");
                        // The rights list comes from the user's role and ID and is appended as one
                        // text block.
                        serverMessage1.Append(RankManager.GenerateRightsList(user.Role, user.userID));
                        Connection.sendMessage(serverMessage1);

                        serverMessage1 = new serverMessage("Db");
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(0);
                        Connection.sendMessage(serverMessage1);

                        serverMessage1 = new serverMessage("@C");
                        Connection.sendMessage(serverMessage1);
                        serverMessage1 = new serverMessage("HE");
                        serverMessage1.appendWiredVL64(1);
                        Connection.sendMessage(serverMessage1);

                        // Uses the sendMessage overload that takes a ready-made string instead of
                        // a serverMessage.
                        Connection.sendMessage("GGH\x01" + "GJRGIhCJb[\x01");

                        serverMessage1 = new serverMessage("HS");
                        Connection.sendMessage(serverMessage1);
                    }
                    else if (LoginResult == 1)
                        gameConnectionManager.endConnection(Connection); //account doesnt exist!!
                    else if (LoginResult == 2)
                    {
                        // A result of 2 still loads the user, because the ban text is looked up by
                        // the user's ID. The text is sent before the connection is closed.
                        user = UserManager.GetUser(AuthTicket);

                        serverMessage1 = new serverMessage("@c");
                        serverMessage1.Append(ModerationDatabase.getBanMessage(user.userID));

                        Connection.sendMessage(serverMessage1);

                        gameConnectionManager.endConnection(Connection); //banned!
                    }
                    break;

                case "@G":
                    serverMessage1 = new serverMessage("@E");
                    // The user ID is written as text and ended with character 2, and buildUser's
                    // text follows it.
                    serverMessage1.Append(user.userID);
                    serverMessage1.appendChar(2);
                    serverMessage1.Append(user.buildUser());
                    Connection.sendMessage(serverMessage1);
                    break;

                case "@H":
                    serverMessage1 = new serverMessage("@F");
                    // Credits go out as text from GetCredits, while pixels follow as a wired VL64
                    // in a separate packet.
                    serverMessage1.Append(user.GetCredits());
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("Fv");
                    serverMessage1.appendWiredVL64(user.GetPixels());
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("Dz");
                    // The two trailing packets carry only constant zeros.
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("Fd");
                    serverMessage1.appendWiredVL64(0);
                    Connection.sendMessage(serverMessage1);
                    break;

                #endregion

                #region Catalogue

                case "BW":
                    // The reply starts with the category count, then gives each category's ID and
                    // its name, ended by character 2.
                    List<RoomCategory> Categories = roomManager.getCategories();

                    serverMessage1 = new serverMessage("C]");
                    serverMessage1.appendWiredVL64(Categories.Count);
                    foreach (RoomCategory Category in Categories)
                    {
                        serverMessage1.appendWiredVL64(Category.ID);
                        serverMessage1.Append(Category.Name);
                        serverMessage1.appendChar(2);
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                case "Ae":
                    // Load runs with the user's role before getCategories and getPages are read.
                    Catalogue.Load(user.Role);

                    List<CataloguePage> PageCategories = Catalogue.getCategories();
                    List<CataloguePage> Pages = Catalogue.getPages();

                    serverMessage1 = new serverMessage("A~");
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(-1);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(0);
                    // The header count adds top-level entries and pages together. For example, 3
                    // categories and 10 pages give 13.
                    serverMessage1.appendWiredVL64(PageCategories.Count() + Pages.Count());

                    foreach (CataloguePage PageCategory in PageCategories)
                    {
                        serverMessage1.appendWiredVL64(PageCategory.Visible);
                        serverMessage1.appendWiredVL64(PageCategory.IconColor);
                        serverMessage1.appendWiredVL64(PageCategory.IconImage);

                        // A parent category sends -1 where a page ID would go. A standalone
                        // top-level page sends its own ID.
                        if (Catalogue.isCategory(PageCategory, user))
                            serverMessage1.appendWiredVL64(-1);
                        else//If it isn't a parent and is just a page outside parents, than send the ID - a normal page.
                            serverMessage1.appendWiredVL64(PageCategory.ID);

                        serverMessage1.Append(PageCategory.Name);
                        serverMessage1.appendChar(2);

                        serverMessage1.appendWiredVL64(PageCategory.ComingSoon);

                        // The same isCategory test decides whether child entries follow. A parent
                        // writes its count from getPagesCount and then nests every page whose
                        // ParentID equals its ID.
                        if (Catalogue.isCategory(PageCategory, user))
                        {
                            int PagesCount = Catalogue.getPagesCount(PageCategory, user);

                            serverMessage1.appendWiredVL64(PagesCount);

                            foreach (CataloguePage Page in Pages)
                            {
                                // For example, a parent with ID 5 nests every page with ParentID
                                // 5, and each nested entry ends with a constant 0.
                                if (Page.ParentID == PageCategory.ID)
                                {
                                    serverMessage1.appendWiredVL64(Page.Visible);
                                    serverMessage1.appendWiredVL64(Page.IconColor);
                                    serverMessage1.appendWiredVL64(Page.IconImage);
                                    serverMessage1.appendWiredVL64(Page.ID);
                                    serverMessage1.Append(Page.Name);
                                    serverMessage1.appendChar(2);
                                    serverMessage1.appendWiredVL64(Page.ComingSoon);
                                    serverMessage1.appendWiredVL64(0);
                                }
                            }
                        }
                        else
                            serverMessage1.appendWiredVL64(0);
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                case "Af":
                    // The page ID is the only value in Content.
                    int PageID = Encoding.decodeVL64(Message.Content);

                    // A page ID of -1 sends nothing.
                    if (PageID == -1)//index
                        break;

                    CataloguePage Page1 = Catalogue.getPage(PageID);

                    serverMessage1 = new serverMessage("A\x007f");
                    // "K" is the default prefix for the page text. The layout branches below may
                    // replace it with "PA" or "I".
                    string CataIdentifier = "K";
                    serverMessage1.appendWiredVL64(PageID);

                    // Any layout whose last character is "3" sends 3 and keeps "K". A layout
                    // ending in "3", for example, takes this branch and not the "pets" branch.
                    if (Page1.Layout.Substring(Page1.Layout.Length - 1) == "3")
                    {
                        serverMessage1.Append(Page1.Layout);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(3);
                    }
                    else if (Page1.Layout == "pets")
                    {
                        serverMessage1.Append(Page1.Layout);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(2);
                        CataIdentifier = "PA";
                    }
                    else
                    {
                        serverMessage1.Append(Page1.Layout);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(2);
                        CataIdentifier = "I";
                    }

                    // Headline, Text, MoreDetails and ExtraData are written only when they are
                    // non-empty. Teaser is always written.
                    if (Page1.Headline != "")
                    {
                        serverMessage1.Append(Page1.Headline);
                        serverMessage1.appendChar(2);
                    }
                    serverMessage1.Append(Page1.Teaser);
                    serverMessage1.appendChar(2);

                    if (Page1.Text != "")
                    {
                        serverMessage1.Append(CataIdentifier);
                        serverMessage1.Append(Page1.Text);
                        serverMessage1.appendChar(2);
                    }

                    if (Page1.MoreDetails != "")
                    {
                        serverMessage1.Append(Page1.MoreDetails);
                        serverMessage1.appendChar(2);
                    }

                    // ExtraData is appended without a closing character 2, unlike the fields
                    // before it.
                    if (Page1.ExtraData != "")
                        serverMessage1.Append(Page1.ExtraData);

                    // The call with PageID comes first and its result is not used. The
                    // parameterless getItems then supplies the list that is sent, so the two calls
                    // stay in this order.
                    Catalogue.getItems(PageID);
                    List<CatalogueItem> Items = Catalogue.getItems();

                    serverMessage1.appendWiredVL64(Items.Count);

                    foreach (CatalogueItem Item in Items)
                    {
                        serverMessage1.appendWiredVL64(Item.TemplateID);
                        serverMessage1.Append(Item.Name);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Item.Cost_Credits);
                        serverMessage1.appendWiredVL64(Item.Cost_Pixels);
                        // Each item entry ends with the constants 1 and -1 after the sprite ID,
                        // and the 1 after the costs is constant too.
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.Append(Item.Type);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Item.SpriteID);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(-1);
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                case "Ad":
                    // Content holds, in order, a VL64 page ID, a VL64 item ID, a two-character B64
                    // length, extra data of that length and then the gift message. Each offset is
                    // found by re-encoding the decoded numbers to learn how many characters they
                    // took.
                    int PageID1 = Encoding.decodeVL64(Message.Content);
                    int ItemID = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(PageID1).Length));
                    // For example, a page ID that encodes to 2 characters and an item ID that
                    // encodes to 3 put the length field at offsets 5 and 6, and the extra data
                    // then starts at offset 7.
                    int ExtradataLength = Encoding.decodeB64(Message.Content.Substring(Encoding.encodeVL64(PageID1).Length + Encoding.encodeVL64(ItemID).Length, 2));
                    string ExtraData2 = Message.Content.Substring(2 + Encoding.encodeVL64(PageID1).Length + Encoding.encodeVL64(ItemID).Length, ExtradataLength);
                    int GiftWrappingConfig = 0;
                    // Everything after the extra data is taken as the gift message.
                    string GiftMessage = Message.Content.Substring(2 + Encoding.encodeVL64(PageID1).Length + Encoding.encodeVL64(ItemID).Length + ExtradataLength);

                    // The user is passed by ref and the wrap setting starts at 0. After a
                    // successful purchase the balance packets read user again, so they show the
                    // values BuyItem left.
                    if (Catalogue.BuyItem(false, ItemID, ExtraData2, user.BuyandWear, GiftMessage, ref user, false, ref GiftWrappingConfig, Connection.connectionID))
                    {
                        serverMessage1 = new serverMessage("AC");
                        Connection.sendMessage(serverMessage1);

                        serverMessage1 = new serverMessage("@F");
                        // Credits are sent as text with ".0" appended, for example 150 becomes
                        // "150.0".
                        serverMessage1.Append(user.Credits);
                        serverMessage1.Append(".0");
                        Connection.sendMessage(serverMessage1);

                        serverMessage1 = new serverMessage("Fv");
                        serverMessage1.appendWiredVL64(user.Pixels);
                        Connection.sendMessage(serverMessage1);

                        // When the user is in a room, Handle is given a message built from "FTHH".
                        // Its first two characters are the FT case's ID, which sends the hand
                        // furniture list.
                        if (user.inRoom)//EntityRemove!
                            Handle(new clientMessage("FTHH"));
                    }
                    else
                    {
                        // A failed purchase sends only "AD" and leaves the balances unsent.
                        serverMessage1 = new serverMessage("AD");
                        Connection.sendMessage(serverMessage1);
                    }

                    break;

                case "F]":
                    // Fixed reply that ignores Content.
                    serverMessage1 = new serverMessage("G{");
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(0);
                    Connection.sendMessage(serverMessage1);
                    break;

                // The ID is accepted with no reply, so it never reaches the warning in the default
                // case.
                case "Fw":
                    break;

                #endregion

                #region Navigator

                case "Fr"://Search owner rooms!
                    // getOwnRooms fills roomManager with this user's rooms, and getRooms reads
                    // that list right after.
                    roomManager.getOwnRooms(user);

                    List<RoomInfo> rooms = roomManager.getRooms();

                    serverMessage1 = new serverMessage("GC");
                    // The search number sent here is incremented after sending, so each reply
                    // carries a new number. If it is 4, this reply sends 4 and the next owner
                    // search sends 5.
                    serverMessage1.appendWiredVL64(user.userSearchID);
                    serverMessage1.appendWiredVL64(5);//Search type! 5 is search by OWNER

                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(rooms.Count);

                    foreach (RoomInfo Room in rooms)
                    {
                        serverMessage1.appendWiredVL64(Room.RoomID);//Room id
                        serverMessage1.appendWiredVL64(0); //Is QRoom~
                        serverMessage1.Append(Room.RoomName);
                        serverMessage1.appendChar(2);
                        serverMessage1.Append(Room.RoomOwner);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Room.RoomStatus);
                        // The current visitor count comes from roomManager by room ID, not from
                        // RoomInfo.
                        serverMessage1.appendWiredVL64(roomManager.getCurrentUsers(Room.RoomID));
                        serverMessage1.appendWiredVL64(Room.MaxUsers);
                        serverMessage1.Append(Room.RoomDescription);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(0);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(0);//The group ID.
                        serverMessage1.appendWiredVL64(0);//Room ad ID!
                        serverMessage1.appendChar(2);
                        // RoomStatus is written a second time at this point in each entry.
                        serverMessage1.appendWiredVL64(Room.RoomStatus);
                        serverMessage1.appendWiredVL64(0);//Group?
                        serverMessage1.appendWiredVL64(0);
                        serverMessage1.appendWiredVL64(0);
                    }

                    Connection.sendMessage(serverMessage1);
                    user.userSearchID++;
                    break;

                case "E|":
                    // Each public room entry begins with a constant 1. The name is written twice
                    // and the room ID twice, with the counts and the model in between.
                    List<RoomInfo> Rooms = roomManager.getPublicRooms();

                    serverMessage1 = new serverMessage("GB");
                    serverMessage1.appendWiredVL64(Rooms.Count);

                    foreach (RoomInfo Room in Rooms)
                    {
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.Append(Room.RoomName);
                        serverMessage1.appendChar(2);
                        serverMessage1.Append(Room.RoomDescription);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Room.Style);
                        serverMessage1.Append(Room.RoomName);//Your image for the room?
                        serverMessage1.appendChar(2);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Room.Invisible);
                        serverMessage1.appendWiredVL64(roomManager.getCurrentUsers(Room.RoomID));
                        serverMessage1.appendWiredVL64(3);//Public images?!?
                        serverMessage1.Append(Room.RoomModel);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Room.RoomID);
                        serverMessage1.appendWiredVL64(0);
                        serverMessage1.Append(Room.SWFs);//Not the /thumbnails/ folder!
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Room.MaxUsers);
                        serverMessage1.appendWiredVL64(Room.RoomID);//Rooms ID again? :o
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                #endregion

                #region Help

                case "F`": //FAQ Front View.
                    // InitFAQs runs first so that both FAQ lists can be read.
                    FAQManager.InitFAQs();
                    List<FAQ> Important = FAQManager.getImportantFAQs();
                    List<FAQ> NotImportant = FAQManager.getFAQs();

                    serverMessage1 = new serverMessage("HF");//Questions!

                    // The important questions are sent first and the rest second, each group as a
                    // count followed by ID and title pairs.
                    serverMessage1.appendWiredVL64(Important.Count);

                    foreach (FAQ Question in Important)
                    {
                        serverMessage1.appendWiredVL64(Question.FaqID);
                        serverMessage1.Append(Question.FaqTitle);
                        serverMessage1.appendChar(2);
                    }

                    serverMessage1.appendWiredVL64(NotImportant.Count);

                    foreach (FAQ Question in NotImportant)
                    {
                        serverMessage1.appendWiredVL64(Question.FaqID);
                        serverMessage1.Append(Question.FaqTitle);
                        serverMessage1.appendChar(2);
                    }

                    Connection.sendMessage(serverMessage1);

                    break;

                case "Fa":
                    // InitFAQCats must run before getFAQCats, and each category entry ends with a
                    // constant 0.
                    FAQManager.InitFAQCats();
                    List<FAQCat> Categories1 = FAQManager.getFAQCats();

                    serverMessage1 = new serverMessage("HG");

                    serverMessage1.appendWiredVL64(Categories1.Count);

                    foreach (FAQCat Question in Categories1)
                    {
                        serverMessage1.appendWiredVL64(Question.CatID);
                        serverMessage1.Append(Question.CatName);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(0);//Random amount?
                    }

                    Connection.sendMessage(serverMessage1);

                    break;

                case "Fb":
                    // The FAQ ID is decoded from Content and its text is appended without a
                    // closing character 2.
                    int FAQID = Encoding.decodeVL64(Message.Content);

                    FAQ FAQ1 = FAQManager.getFAQ(FAQID);

                    serverMessage1 = new serverMessage("HH");
                    serverMessage1.appendWiredVL64(FAQ1.FaqID);
                    serverMessage1.Append(FAQ1.FaqContent);

                    Connection.sendMessage(serverMessage1);
                    break;

                case "Fc":
                    // The search text is everything after the first two characters of Content.
                    string SearchString = Message.Content.Substring(2);

                    List<FAQ> Questions = FAQManager.getFAQsBySearch(SearchString);

                    serverMessage1 = new serverMessage("HI");

                    serverMessage1.appendWiredVL64(Questions.Count);

                    foreach (FAQ Question in Questions)
                    {
                        serverMessage1.appendWiredVL64(Question.FaqID);
                        serverMessage1.Append(Question.FaqTitle);
                        serverMessage1.appendChar(2);
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                #endregion

                #region Room

                case "FG": //Initialize the room .. lol
                    // The last three characters of Content are cut off before decoding, so only
                    // the leading part is read as the VL64 room ID.
                    int RoomID = Encoding.decodeVL64(Message.Content.Substring(0, Message.Content.Length - 3));

                    // Room and roomInstance are replaced here, so every later room case works on
                    // the room entered last.
                    Room = roomManager.getGuestRoom(RoomID);
                    roomInstance = roomManager.getRoomInstance(RoomID);

                    serverMessage1 = new serverMessage("@S");
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("Bf");
                    serverMessage1.Append("http://hotel.example");
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("AE");
                    // The model name is sent with the prefix "model_", followed by the room ID.
                    serverMessage1.Append("model_" + Room.RoomModel);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(Room.RoomID);
                    Connection.sendMessage(serverMessage1);

                    // addUser must come before GetUser, or the room would not yet hold this user.
                    // inRoom turns on the room broadcasts and the hand refreshes in other cases.
                    roomInstance.addUser(user, Connection.connectionID);
                    user.inRoom = true;

                    roomUser = roomInstance.GetUser(user);

                    // Rights holders and admins both get "@j". Only admins also get "@o", and both
                    // gain a "flatctrl" special state with the value "useradmin".
                    if (roomUser.HasRights || roomUser.HasAdmin)
                    {
                        //Room owner or room grant
                        serverMessage1 = new serverMessage("@j");
                        Connection.sendMessage(serverMessage1);

                        if (roomUser.HasAdmin)
                        {
                            //Server management
                            serverMessage1 = new serverMessage("@o");
                            Connection.sendMessage(serverMessage1);
                        }

                        roomUser.SpecialStates.Add("flatctrl", new RoomUser.RoomUserStatus("flatctrl", true, "useradmin", 0));
                    }

                    // MustUpdate is set on the room user and is not read anywhere in this handler.
                    roomUser.MustUpdate = true;

                    serverMessage1 = new serverMessage("EY"); //Room voting!
                    // The room's vote amount is sent last during entry.
                    serverMessage1.appendWiredVL64(Room.voteAmount);
                    Connection.sendMessage(serverMessage1);

                    break;

                case "CW":
                    // Sends the room's contents in this fixed order: client map, heightmap, users,
                    // an empty "@^", floor items, wall items, this user's details and the
                    // statuses. It uses Room and roomInstance from FG.
                    serverMessage1 = new serverMessage("@_");//Client-map
                    serverMessage1.Append(roomInstance.Interactor.ClientMap);
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("GV");//Heightmap
                    serverMessage1.Append(Room.DefaultHeightmap);
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("@\\"); //Add room users
                    serverMessage1.Append(roomInstance.getDynamicUnits());
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("@^");
                    serverMessage1.appendWiredVL64(0);
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("@`"); //Floor furniture
                    serverMessage1.Append(roomInstance.Interactor.BuildFloorFurniList());
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("@m");  //Wallfurniture
                    serverMessage1.Append(roomInstance.Interactor.BuildWallFurniList());
                    Connection.sendMessage(serverMessage1);

                    // Reuses the "@\\" ID, now with a leading 1 and the details built for this
                    // user.
                    serverMessage1 = new serverMessage("@\\");
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.Append(roomInstance.getDetails(user));
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("GW");
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(Room.RoomID);
                    serverMessage1.appendWiredVL64(1);
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("@b");//Things like :eek:
                    serverMessage1.Append(roomInstance.buildDynamicStatuses());
                    Connection.sendMessage(serverMessage1);
                    break;

                case "FA":
                    // Sends "CP" and then the room info. FQ calls this case again after saving
                    // settings so that the new values come back.
                    serverMessage1 = new serverMessage("CP");
                    Connection.sendMessage(serverMessage1);
                    serverMessage1 = new serverMessage("GF");
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(Room.RoomID);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.Append(Room.RoomName);
                    serverMessage1.appendChar(2);
                    serverMessage1.Append(Room.RoomOwner);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(Room.RoomStatus);
                    // The visitor count comes from roomManager, while the other fields come from
                    // the stored Room.
                    serverMessage1.appendWiredVL64(roomManager.getCurrentUsers(Room.RoomID));
                    serverMessage1.appendWiredVL64(Room.MaxUsers);
                    serverMessage1.Append(Room.RoomDescription);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(2);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.Append("Project Torpeedo");
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(0);
                    Connection.sendMessage(serverMessage1);
                    break;

                case "FP":
                    // Settings data for the current room. MaxUsers is written twice, followed by
                    // constant flags.
                    serverMessage1 = new serverMessage("GQ");
                    serverMessage1.appendWiredVL64(Room.RoomID);
                    serverMessage1.Append(Room.RoomName);
                    serverMessage1.appendChar(2);
                    serverMessage1.Append(Room.RoomDescription);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(Room.RoomStatus);
                    serverMessage1.appendWiredVL64(roomManager.getCurrentUsers(Room.RoomID));
                    serverMessage1.appendWiredVL64(Room.MaxUsers);
                    serverMessage1.appendWiredVL64(Room.MaxUsers);
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.Append("Project Torpeedo");
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(0);
                    serverMessage1.appendWiredVL64(1);
                    serverMessage1.appendWiredVL64(0);
                    Connection.sendMessage(serverMessage1);
                    break;

                case "FQ":
                    // The user is looked up again in the room, and the change is dropped unless
                    // they have rights or admin.
                    RoomUser settingsUser = roomInstance.GetUser(user);

                    if (!settingsUser.HasRights && !settingsUser.HasAdmin)
                        break;

                    // The room ID at the start of Content is skipped by the length of the current
                    // Room.RoomID once encoded, not by decoding it. A two-character B64 name
                    // length follows.
                    int roomNameLength = Encoding.decodeB64(Message.Content.Substring(Encoding.encodeVL64(Room.RoomID).Length, 2));

                    // The name is cut out after the length field and passed through FilterChars
                    // with the list "2,9,10,13". For example, a length of 5 takes 5 characters.
                    Room.RoomName = Torpeedo.Specialized.SpecialFilters.FilterChars("2,9,10,13", Message.Content.Substring(Encoding.encodeVL64(Room.RoomID).Length + 2, roomNameLength));
                    // Content is cut down to what follows the name, so each read after this starts
                    // at offset 0.
                    Message.Content = Message.Content.Substring(Encoding.encodeVL64(Room.RoomID).Length + 2 + roomNameLength);

                    // The description uses the same pattern: a two-character B64 length, that many
                    // characters, then Content is cut again.
                    int roomDescLength = Encoding.decodeB64(Message.Content.Substring(0, 2));

                    Room.RoomDescription = Torpeedo.Specialized.SpecialFilters.FilterChars("2,9,10,13", Message.Content.Substring(2, roomDescLength));
                    Message.Content = Message.Content.Substring(2 + roomDescLength);

                    // The status is decoded from the front of Content, and MaxUsers from offset 3.
                    Room.RoomStatus = Encoding.decodeVL64(Message.Content);

                    Room.MaxUsers = Encoding.decodeVL64(Message.Content.Substring(3));

                    // Content is advanced past MaxUsers and then by three more characters, so it
                    // starts at the category.
                    Message.Content = Message.Content.Substring(3 + Encoding.encodeVL64(Room.MaxUsers).Length);
                    Message.Content = Message.Content.Substring(3);
                    Room.RoomCategory = Encoding.decodeVL64(Message.Content);

                    // The tag count is decoded right after the encoded category.
                    int TagAmount = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(Room.RoomCategory).Length));

                    // Content is advanced past the category and one more character, which is taken
                    // to be the tag count.
                    Message.Content = Message.Content.Substring(Encoding.encodeVL64(Room.RoomCategory).Length + 1);

                    // The old tags are cleared, so the tags in the message replace them
                    // completely.
                    Room.Tags.Clear();

                    // Each tag is a two-character B64 length plus text, and the loop counts down
                    // until TagAmount is 0. A count of 0 keeps no tags.
                    for (; TagAmount != 0; TagAmount--)
                    {
                        string TagString = Message.Content.Substring(2, Encoding.decodeB64(Message.Content.Substring(0, 2)));

                        Room.Tags.Add(TagString);

                        Message.Content = Message.Content.Substring(2 + TagString.Length);
                    }

                    // The two closing characters are flags: "A" means true and any other character
                    // means false.
                    Room.EnablePets = Message.Content.Substring(0, 1) == "A";
                    Room.OtherPetsEatFood = Message.Content.Substring(1, 1) == "A";

                    // The room is saved before the "GS" and "GH" notices, and then FA resends the
                    // room info.
                    roomManager.UpdateRoom(Room);
                    serverMessage1 = new serverMessage("GS");//Room status (settings)
                    serverMessage1.appendWiredVL64(Room.RoomID);
                    Connection.sendMessage(serverMessage1);

                    serverMessage1 = new serverMessage("GH");//Room info
                    serverMessage1.appendWiredVL64(Room.RoomID);
                    Connection.sendMessage(serverMessage1);

                    Handle(new clientMessage("FA"));
                    break;

                case "FT":
                    // The hand list for this user comes from the room's Interactor.
                    List<CatalogueItem> HandFurni = roomInstance.Interactor.GetHandFurniList(user.userID);

                    serverMessage1 = new serverMessage("BL");
                    serverMessage1.appendWiredVL64(HandFurni.Count);//Gets added to hand amount counter!
                    foreach (CatalogueItem Item in HandFurni)
                    {
                        // Each item ID is written negated first and plain later, so ID 12 goes out
                        // as -12 and then as 12.
                        serverMessage1.appendWiredVL64(-Item.ID);
                        serverMessage1.appendWiredVL64(0);
                        serverMessage1.Append(Item.Type.ToUpper());
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(Item.ID);
                        serverMessage1.appendWiredVL64(Item.SpriteID);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(1);
                        serverMessage1.appendWiredVL64(-1);
                        // Items of type "s" get an extra character 2 and a 0 at the end of their
                        // entry.
                        if (Item.Type == "s")
                        {
                            serverMessage1.appendChar(2);
                            serverMessage1.appendWiredVL64(0);
                        }
                    }
                    // The item count is written again after the entries, as well as at the start.
                    serverMessage1.appendWiredVL64(HandFurni.Count);

                    Connection.sendMessage(serverMessage1);
                    break;

                case "AZ":
                    string PlacedItemString = Message.Content.Substring(2);

                    // The first word after the two leading characters is the item ID as the client
                    // sends it. Adding -2 times the value negates it, so -12 becomes 12.
                    int PlacedItemID = Int32.Parse(PlacedItemString.Split(' ')[0]);
                    PlacedItemID += (PlacedItemID * -2);

                    // The item is resolved through its template before the rights check. A user
                    // without rights or admin then gets no reply.
                    CatalogueItem PlacedItem = CatalogueItem.Parse(Catalogue.getRowForTemplateID(Catalogue.getTemplateFromID(PlacedItemID, true, true)));
                    RoomUser placingUser = roomInstance.GetUser(user);

                    if (!placingUser.HasRights && !placingUser.HasAdmin)
                        break;

                    if (PlacedItem.Type != "i")
                    {
                        // Coordinates come from splitting the whole Content: word 1 is x, word 2
                        // is y and word 3 is the direction.
                        string[] stringArray = Message.Content.Split(' ');
                        int x = int.Parse(stringArray[1]);
                        int y = int.Parse(stringArray[2]);
                        int direction = int.Parse(stringArray[3]);

                        // This placement passes true as the sixth argument, while the move case
                        // (AI) passes false.
                        roomInstance.Interactor.RequestMoveFloorItem(user, PlacedItemID, x, y, direction, true, Connection.connectionID);
                    }
                    else
                    {
                        // The wall position begins 4 characters past the ID's length. For ID 12,
                        // the two leading characters, "-12" and a space take 6 characters, and 4
                        // plus 2 gives 6.
                        string wallpos = Message.Content.Substring(4 + PlacedItemID.ToString().Length);
                        roomInstance.Interactor.RequestMoveWallItem(PlacedItemID, wallpos, user, true, Connection.connectionID);
                    }

                    // After a placement, the hand list is resent in the same way as after a
                    // purchase.
                    if (user.inRoom)//EntityRemove!
                        Handle(new clientMessage("FTHH"));

                    break;

                case "AI":
                    int FloorItemID = Encoding.decodeVL64(Message.Content);
                    // x, y and rotation are chained VL64 values. Each one starts after the
                    // re-encoded lengths of the values before it.
                    int x1 = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(FloorItemID).Length));
                    int y1 = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(FloorItemID).Length + Encoding.encodeVL64(x1).Length));
                    int rotation = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(FloorItemID).Length + Encoding.encodeVL64(x1).Length + Encoding.encodeVL64(y1).Length));

                    RoomUser movingUser = roomInstance.GetUser(user);

                    // Users without rights or admin get a movement message through
                    // SendFurniMovement instead of the move request.
                    if (movingUser.HasRights || movingUser.HasAdmin)
                        roomInstance.Interactor.RequestMoveFloorItem(user, FloorItemID, x1, y1, rotation, false, Connection.connectionID);
                    else
                        //If they are not allowed, then send the item back to its old position!
                        roomInstance.Interactor.SendFurniMovement(false, false, FloorItemID, Connection.connectionID);
                    break;

                case "AC":
                    int closetID = Encoding.decodeVL64(Message.Content);
                    // The second VL64 is the item ID, found after the re-encoded closet value.
                    int itemID1 = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(closetID).Length));

                    // Only HasAdmin allows a pickup here; rights alone are not enough. A closet
                    // value of 1 picks up a wall item and any other value a floor item.
                    if (roomUser.HasAdmin)
                    {
                        if (closetID != 1)//Trax?
                            roomInstance.Interactor.RequestPickupFloorItem(itemID1, user.userID);
                        else
                            roomInstance.Interactor.RequestPickupWallItem(itemID1, user.userID);

                        // The hand list is resent after a pickup by an admin.
                        Handle(new clientMessage("FTHH"));
                    }
                    break;

                case "AK":
                    // The target x and y are chained VL64 values, passed to RequestMovePlayer with
                    // null and false.
                    int x2 = Encoding.decodeVL64(Message.Content);
                    int y2 = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(x2).Length));

                    roomInstance.Interactor.RequestMovePlayer(user, x2, y2, null, false);
                    break;

                #endregion

                #region Badge

                case "B]":
                    // Sends every badge the user has for their role, then the active badges with
                    // their slot numbers.
                    List<Badge> Badges = Torpeedo.Habbo_Hotel.Users.Badges.GetBadges(user, user.Role);

                    serverMessage1 = new serverMessage("Ce");

                    serverMessage1.appendWiredVL64(Badges.Count);

                    foreach (Badge Badge1 in Badges)
                    {
                        serverMessage1.Append(Badge1.BadgeName);
                        serverMessage1.appendChar(2);
                    }

                    Badges = Torpeedo.Habbo_Hotel.Users.Badges.GetActiveBadges(user);

                    serverMessage1.appendWiredVL64(Badges.Count);

                    foreach (Badge Badge1 in Badges)
                    {
                        serverMessage1.appendWiredVL64(Badge1.BadgeSlot);
                        serverMessage1.Append(Badge1.BadgeName);
                        serverMessage1.appendChar(2);

                    }

                    Connection.sendMessage(serverMessage1);

                    break;

                case "B^":
                    // All badges are reset before the new slots are applied, so any slot missing
                    // from the message stays cleared.
                    Torpeedo.Habbo_Hotel.Users.Badges.ResetBadges(user);

                    // Reads pairs until Content is empty: a VL64 slot, then a B64 length and a
                    // badge name. A pair with an empty name uses up its slot and assigns nothing.
                    while (Message.Content != "")
                    {
                        int Slot = Encoding.decodeVL64(Message.Content);
                        Message.Content = Message.Content.Substring(Encoding.encodeVL64(Slot).Length);

                        int Length = Encoding.decodeB64(Message.Content.Substring(0, 2));
                        string Badge = Message.Content.Substring(2, Length);

                        Message.Content = Message.Content.Substring(2 + Length);

                        if (Badge != "")
                            Torpeedo.Habbo_Hotel.Users.Badges.UpdateBadge(user, Badge, Slot);
                    }

                    // UpdateLeftBadges runs after every slot has been applied.
                    Torpeedo.Habbo_Hotel.Users.Badges.UpdateLeftBadges(user);

                    // Badges was declared in the B] case. Switch sections share one scope, so the
                    // variable is assigned again here.
                    Badges = Torpeedo.Habbo_Hotel.Users.Badges.GetBadges(user, user.Role);

                    serverMessage1 = new serverMessage("Ce");

                    serverMessage1.appendWiredVL64(Badges.Count);

                    foreach (Badge Badge1 in Badges)
                    {
                        serverMessage1.Append(Badge1.BadgeName);
                        serverMessage1.appendChar(2);
                    }

                    Badges = Torpeedo.Habbo_Hotel.Users.Badges.GetActiveBadges(user);

                    serverMessage1.appendWiredVL64(Badges.Count);

                    foreach (Badge Badge1 in Badges)
                    {
                        serverMessage1.appendWiredVL64(Badge1.BadgeSlot);
                        serverMessage1.Append(Badge1.BadgeName);
                        serverMessage1.appendChar(2);
                    }

                    Connection.sendMessage(serverMessage1);

                    // The worn badges go out with the user's ID as "Cd". They are broadcast to the
                    // room only when the user is in one.
                    serverMessage1 = new serverMessage("Cd");
                    serverMessage1.appendWiredVL64(user.userID);
                    serverMessage1.appendWiredVL64(Badges.Count);//Gets amount of worn badges on room badge update!

                    foreach (Badge Badge1 in Badges)
                    {
                        serverMessage1.appendWiredVL64(Badge1.BadgeSlot);
                        serverMessage1.Append(Badge1.BadgeName);
                        serverMessage1.appendChar(2);
                    }

                    if (user.inRoom)
                        roomInstance.RoomBroadcast(serverMessage1);//Use broadcast!

                    break;

                case "B_":
                    // Sends the same "Cd" data as B^, but only to this connection.
                    List<Badge> Badges1 = Torpeedo.Habbo_Hotel.Users.Badges.GetActiveBadges(user);

                    serverMessage1 = new serverMessage("Cd");
                    serverMessage1.appendWiredVL64(user.userID);

                    serverMessage1.appendWiredVL64(Badges1.Count);

                    foreach (Badge Badge1 in Badges1)
                    {
                        serverMessage1.appendWiredVL64(Badge1.BadgeSlot);
                        serverMessage1.Append(Badge1.BadgeName);
                        serverMessage1.appendChar(2);
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                #endregion

                #region Misc. Room

                case "A^":
                    // A user with the "swim" status makes Handle return with no reply.
                    if (roomInstance.HasUniqueStatus(user, "swim")) return;

                    // Removes "carryd" statuses from the room user and tells the room this user's
                    // room user ID.
                    roomInstance.RemoveUniqueStatuses(roomUser, "carryd");

                    serverMessage1 = new serverMessage("Ga");
                    serverMessage1.appendWiredVL64(roomUser.RoomUserID);

                    roomInstance.RoomBroadcast(serverMessage1);

                    break;

                case "EU":
                    RoomUser roomUser1 = roomInstance.GetUser(user);

                    if (!roomUser1.HasRights && !roomUser1.HasAdmin)
                        break;

                    // The room's dimmer is fetched only after the rights check.
                    CatalogueItem Dimmer = roomInstance.Interactor.GetRoomDimmer(roomInstance.RoomInfo.RoomID);

                    serverMessage1 = new serverMessage("Em");

                    serverMessage1.appendWiredVL64(3);

                    serverMessage1.appendWiredVL64(Dimmer.PresetCur);

                    // Presets 1 to 3 are each stored as comma-separated text. For example,
                    // "2,#FF0000,200" sends 2, then "#FF0000" ended by character 2, then 200.
                    for (int Index = 1; Index <= 3; Index++)
                    {
                        string[] Data = Dimmer.Presets[Index].Split(',');
                        serverMessage1.appendWiredVL64(Index);
                        serverMessage1.appendWiredVL64(int.Parse(Data[0]));
                        serverMessage1.Append(Data[1]);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(int.Parse(Data[2]));
                    }

                    Connection.sendMessage(serverMessage1);
                    break;

                case "EV":
                    RoomUser roomUser3 = roomInstance.GetUser(user);

                    if (!roomUser3.HasRights && !roomUser3.HasAdmin)
                        break;

                    // The index is read from offset 0, the state from offset 1, a 7-character
                    // colour from offset 4 and the intensity from offset 11.
                    int PresetIndex = Encoding.decodeVL64(Message.Content);
                    int PresetState = Encoding.decodeVL64(Message.Content.Substring(1));
                    string PresetColour = Message.Content.Substring(4, 7);
                    int PresetIntensity = Encoding.decodeVL64(Message.Content.Substring(11));

                    // Indexes outside 1 to 3 and states outside 1 to 2 are ignored with no reply.
                    if (PresetIndex < 1 || PresetIndex > 3 || PresetState > 2 || PresetState < 1)
                        break;

                    roomInstance.Interactor.UpdateRoomDimmer(roomInstance.RoomInfo.RoomID, PresetIndex, PresetState,
                                                             PresetColour, PresetIntensity, true);
                    break;

                case "EW":
                    RoomUser roomUser2 = roomInstance.GetUser(user);

                    if (!roomUser2.HasRights && !roomUser2.HasAdmin)
                        break;

                    // Passes zeros, an empty colour and false to the same dimmer update as the
                    // preset save, which passes true.
                    roomInstance.Interactor.UpdateRoomDimmer(roomInstance.RoomInfo.RoomID, 0, 0, "", 0, false);
                    break;

                case "@j":
                    serverMessage1 = new serverMessage("@d");
                    // The reply is 1 when Content has "¬", character 1 or character 2, and 0
                    // otherwise.
                    if (Message.Content.Contains("¬") || Message.Content.Contains('\x01'.ToString()) || Message.Content.Contains('\x02'.ToString()))
                        serverMessage1.appendWiredVL64(1);
                    else
                        serverMessage1.appendWiredVL64(0);

                    Connection.sendMessage(serverMessage1);
                    break;

                #endregion Misc. Room

                #region Pets

                case "nx":
                    // Lists every pet that PetsManager holds for this user, with the same type,
                    // race and colour layout as the level-up card.
                    List<Pet> Pets = PetsManager.PetsList(user.userID);

                    serverMessage1 = new serverMessage("IX");

                    serverMessage1.appendWiredVL64(Pets.Count);

                    foreach (Pet OwnedPet in Pets)
                    {
                        serverMessage1.appendWiredVL64(OwnedPet.PetID);
                        serverMessage1.Append(OwnedPet.PetName);
                        serverMessage1.appendChar(2);
                        serverMessage1.Append(OwnedPet.PetType);
                        serverMessage1.appendChar(32);
                        serverMessage1.Append(OwnedPet.PetRace);
                        serverMessage1.appendChar(32);
                        serverMessage1.Append(OwnedPet.PetColour);
                        serverMessage1.appendChar(2);
                        serverMessage1.appendWiredVL64(OwnedPet.PetType);
                    }

                    Connection.sendMessage(serverMessage1);

                    break;

                case "ny":
                    int petID = Encoding.decodeVL64(Message.Content);

                    // The pet is taken from the current room's intelligence. The owner's name is
                    // found through UserManager.
                    Pet pet = roomInstance.Intelligence.GetPet(petID);

                    serverMessage1 = new serverMessage("IY");
                    serverMessage1.appendWiredVL64(pet.PetID);
                    serverMessage1.Append(pet.PetName);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(pet.PetLevel);
                    // The constant 20 is written where the comment names the maximum level.
                    serverMessage1.appendWiredVL64(20);//Pets.MaxLevel
                    serverMessage1.appendWiredVL64(pet.PetExperience);
                    serverMessage1.appendWiredVL64(pet.MaxPetExperience);
                    serverMessage1.appendWiredVL64(pet.PetEnergy);
                    serverMessage1.appendWiredVL64(pet.MaxPetEnergy);
                    serverMessage1.appendWiredVL64(pet.PetSatiety);
                    serverMessage1.appendWiredVL64(pet.MaxPetSatiety);
                    serverMessage1.Append(pet.PetType);
                    serverMessage1.appendChar(32);
                    serverMessage1.Append(pet.PetRace);
                    serverMessage1.appendChar(32);
                    serverMessage1.Append(pet.PetColour);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendWiredVL64(6);
                    serverMessage1.appendWiredVL64(pet.PetOwner);
                    serverMessage1.appendWiredVL64(pet.PetAge);
                    serverMessage1.Append(UserManager.GetUser(pet.PetOwner).Username);
                    serverMessage1.appendChar(2);
                    serverMessage1.appendChar(2); //Balloon?

                    Connection.sendMessage(serverMessage1);

                    break;

                case "nz":
                    int Petid = Encoding.decodeVL64(Message.Content);
                    int X = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(Petid).Length));
                    int Y = Encoding.decodeVL64(Message.Content.Substring(Encoding.encodeVL64(Petid).Length + Encoding.encodeVL64(X).Length));

                    // Nothing happens unless the pet exists and belongs to this user.
                    Pet placingPet = PetsManager.getPet(Petid);

                    if (placingPet == null || placingPet.PetOwner != user.userID)
                        break;

                    // The pet is added at the decoded X and Y, and "I\\" then returns its ID to
                    // this connection.
                    roomInstance.Intelligence.AddPet(Petid, X, Y, true);

                    serverMessage1 = new serverMessage("I\\");
                    serverMessage1.appendWiredVL64(Petid);
                    Connection.sendMessage(serverMessage1);

                    break;


                case "n|":
                    int petID1 = Encoding.decodeVL64(Message.Content);

                    // The command list depends on the pet's level as PetsManager holds it. The
                    // level-up path calls this case after raising the level.
                    List<PetCommand> Commands = PetsManager.loadCommands(PetsManager.getPet(petID1).PetLevel);

                    serverMessage1 = new serverMessage("I]");
                    serverMessage1.appendWiredVL64(petID1);
                    serverMessage1.appendWiredVL64(Commands.Count);//Commands

                    foreach (PetCommand command in Commands)
                        serverMessage1.appendWiredVL64(command.CommandID);

                    Connection.sendMessage(serverMessage1);
                    break;
                #endregion

                default:
                    // An unknown ID is logged with its raw and decoded forms, and no reply is
                    // sent.
                    Environment.GetLog().writeWarning("No message handler for message " + Message.ID + " (" + Message.decodedID + ")");
                    break;
            }
        }

        /// <summary>
        /// Sends an server error to the client. Client will output the message in a friendly red box.
        /// </summary>
        public void sendLocalError(string Error)
        {
            // Sends the error text after the "@a" ID, with no closing character.
            serverMessage serverMessage1 = new serverMessage("@a");
            serverMessage1.Append(Error);

            Connection.sendMessage(serverMessage1);
        }
    }
}
