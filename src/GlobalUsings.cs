global using AsLib;
