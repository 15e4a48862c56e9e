-- The server's tables. Safe to load again: tables are created only when missing, rows added only once.

CREATE TABLE IF NOT EXISTS members (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(50) NOT NULL,
  figure VARCHAR(255) NOT NULL DEFAULT '',
  sex CHAR(1) NOT NULL DEFAULT 'M',
  mission VARCHAR(100) NOT NULL DEFAULT '',
  credits INT NOT NULL DEFAULT 0,
  pixels INT NOT NULL DEFAULT 0,
  role INT NOT NULL DEFAULT 1,
  -- Text, so that the value written is read back as written: 'yyyy-MM-dd HH:mm:ss'.
  lastlogin VARCHAR(32) NOT NULL DEFAULT '2000-01-01 00:00:00',
  ticket VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS torpeedo_roles (
  role INT NOT NULL,
  fuse VARCHAR(100) NOT NULL,
  PRIMARY KEY (role, fuse)
);

CREATE TABLE IF NOT EXISTS bans (
  userid INT NOT NULL PRIMARY KEY,
  reason VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS members_badges (
  userid INT NOT NULL,
  badgeid VARCHAR(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS members_badges_active (
  userid INT NOT NULL,
  badgeid VARCHAR(20) NOT NULL,
  slotid INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS roles_badges (
  roleid INT NOT NULL,
  badgeid VARCHAR(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS catalogue_pages (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  parentid INT NOT NULL DEFAULT 0,
  minrole INT NOT NULL DEFAULT 1,
  name VARCHAR(100) NOT NULL,
  visible INT NOT NULL DEFAULT 1,
  iconcolor INT NOT NULL DEFAULT 1,
  iconimage INT NOT NULL DEFAULT 1,
  comingsoon INT NOT NULL DEFAULT 0,
  layout VARCHAR(50) NOT NULL DEFAULT 'default_3x3',
  headline VARCHAR(100) NOT NULL DEFAULT '',
  teaser VARCHAR(100) NOT NULL DEFAULT '',
  text TEXT NOT NULL,
  moredetails TEXT NOT NULL,
  extradata TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS catalogue_items (
  templateid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  pageid INT NOT NULL,
  name VARCHAR(100) NOT NULL,
  type CHAR(1) NOT NULL DEFAULT 's',
  spriteid INT NOT NULL DEFAULT 0,
  cost_credits INT NOT NULL DEFAULT 0,
  cost_pixels INT NOT NULL DEFAULT 0
);

-- One row a furniture item. roomid 0: in its owner's hand.
CREATE TABLE IF NOT EXISTS furniture (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  templateid INT NOT NULL,
  ownerid INT NOT NULL,
  roomid INT NOT NULL DEFAULT 0,
  x INT NOT NULL DEFAULT 0,
  y INT NOT NULL DEFAULT 0,
  rotation INT NOT NULL DEFAULT 0,
  wallpos VARCHAR(100) NOT NULL DEFAULT '',
  extradata VARCHAR(100) NOT NULL DEFAULT ''
);

-- A room's dimmer: the wall item, its three presets ('state,#colour,intensity'), the current one and whether it is on.
CREATE TABLE IF NOT EXISTS room_dimmers (
  roomid INT NOT NULL PRIMARY KEY,
  itemid INT NOT NULL,
  enabled INT NOT NULL DEFAULT 0,
  preset_cur INT NOT NULL DEFAULT 1,
  preset1 VARCHAR(20) NOT NULL DEFAULT '1,#000000,255',
  preset2 VARCHAR(20) NOT NULL DEFAULT '1,#000000,255',
  preset3 VARCHAR(20) NOT NULL DEFAULT '1,#000000,255'
);

CREATE TABLE IF NOT EXISTS room_categories (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL
);

-- Heightmap rows are separated by char 13; 'x' is a closed tile, a digit an open tile of that height.
CREATE TABLE IF NOT EXISTS room_models (
  name VARCHAR(20) NOT NULL PRIMARY KEY,
  heightmap TEXT NOT NULL,
  doorx INT NOT NULL,
  doory INT NOT NULL
);

CREATE TABLE IF NOT EXISTS rooms (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  owner VARCHAR(50) NOT NULL DEFAULT '',
  description VARCHAR(255) NOT NULL DEFAULT '',
  status INT NOT NULL DEFAULT 0,
  maxusers INT NOT NULL DEFAULT 25,
  category INT NOT NULL DEFAULT 0,
  model VARCHAR(20) NOT NULL DEFAULT 'a',
  tags VARCHAR(255) NOT NULL DEFAULT '',
  votes INT NOT NULL DEFAULT 0,
  enablepets INT NOT NULL DEFAULT 1,
  otherpetseatfood INT NOT NULL DEFAULT 0,
  public INT NOT NULL DEFAULT 0,
  style INT NOT NULL DEFAULT 0,
  invisible INT NOT NULL DEFAULT 0,
  swfs VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS room_rights (
  userid INT NOT NULL,
  roomid INT NOT NULL
);

CREATE TABLE IF NOT EXISTS faq_categories (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS faqs (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  categoryid INT NOT NULL DEFAULT 0,
  important INT NOT NULL DEFAULT 0,
  title VARCHAR(255) NOT NULL,
  content TEXT NOT NULL
);

-- roomid 0: not in a room. Experience counts up across levels.
CREATE TABLE IF NOT EXISTS pets (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ownerid INT NOT NULL,
  name VARCHAR(50) NOT NULL,
  type INT NOT NULL DEFAULT 0,
  race VARCHAR(10) NOT NULL DEFAULT '0',
  colour VARCHAR(10) NOT NULL DEFAULT 'FFFFFF',
  level INT NOT NULL DEFAULT 1,
  experience INT NOT NULL DEFAULT 0,
  energy INT NOT NULL DEFAULT 100,
  satiety INT NOT NULL DEFAULT 100,
  birthdate DATE NOT NULL DEFAULT (CURRENT_DATE),
  roomid INT NOT NULL DEFAULT 0,
  x INT NOT NULL DEFAULT 0,
  y INT NOT NULL DEFAULT 0
);

-- The level from which a pet knows each command.
CREATE TABLE IF NOT EXISTS pet_commands (
  id INT NOT NULL PRIMARY KEY,
  command VARCHAR(50) NOT NULL,
  level INT NOT NULL
);

INSERT IGNORE INTO room_models (name, heightmap, doorx, doory) VALUES
  ('a', 'xxxxxxxxxxxx\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxx000000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxxxxxxxxxx\rxxxxxxxxxxxx', 3, 5);

INSERT IGNORE INTO torpeedo_roles (role, fuse) VALUES (1, 'fuse_login');

INSERT IGNORE INTO pet_commands (id, command, level) VALUES
  (0, 'free', 1), (1, 'sit', 1), (2, 'down', 2), (3, 'here', 3), (4, 'beg', 4), (5, 'dead', 5),
  (6, 'stay', 6), (7, 'follow', 7), (8, 'stand', 8), (9, 'jump', 9), (10, 'speak', 10);
