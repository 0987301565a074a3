-- Conditions for examples/house.json, loaded after src/XRAY.sql:
--   sqlite3 xray.s3db < src/XRAY.sql && sqlite3 xray.s3db < examples/conditions.sql
INSERT INTO Components (Components_Id, Components_Type, Components_OST, Components_Round) VALUES
  (1, 'Walls', 'OST_Walls', 0), (2, 'Doors', 'OST_Doors', 0), (3, 'Floors', 'OST_Floors', 0);
INSERT INTO SwingAlias (Components_Id, Name, L, R) VALUES (2, 'Handing', 'L', 'R');
INSERT INTO Conditions (Components_Id, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit,
  Conditions_ParameterName, Conditions_ParameterValue, Conditions_Active, Conditions_Round, Conditions_DescSrc) VALUES
  (1, 'Type = Generic*', '"EXT-WALL"', '"Exterior wall"', '''Length''', 'LF', '', '', 1, 2, 0),
  (1, 'Type = Interior*', '"INT-WALL"', '"Interior partition"', '''Area''', 'SF', '', '', 1, 2, 0),
  (1, 'Material = Gypsum*', '"GWB"', '"Gypsum wall board"', '''Area''', 'SF', '', '', 1, 0, 0),
  (2, 'Handing = L', '"DOOR-L"', '"Door, left hand"', '1', 'EA', '', '', 1, 0, 0),
  (2, 'Handing = R', '"DOOR-R"', '"Door, right hand"', '1', 'EA', '', '', 1, 0, 0),
  (3, 'Type = Generic*', '"SLAB"', '"Floor slab"', '''Area''', 'SF', '', '', 1, 0, 0);
