x, y = 8, 8
function update()
	setcol(0, x, y, 1)
	if pressed(1) then y = y % 16 + 1 end
	if pressed(2) then y = (y - 2) % 16 + 1 end
	if pressed(3) then x = (x - 2) % 16 + 1 end
	if pressed(4) then x = x % 16 + 1 end
	if pressed(5) then playsnd(1) end
	setcol(2, x, y, 1)
	settext("x: " .. x .. " y: " .. y)
end
