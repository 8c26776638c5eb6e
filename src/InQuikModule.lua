-- The script to add in the terminal: the module sets this script's main, OnStop and OnClose.
require("InQuikModule")
